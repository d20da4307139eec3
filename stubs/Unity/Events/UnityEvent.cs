// Stand-in for the Unity engine (UnityEngine.Events): written for this project, not Unity's code.
// Persistent calls stand for the listeners wired in the Inspector: they are copied by Instantiate
// (their target pointing at the copy); listeners added with AddListener are not, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An Inspector-wired call: a method by name on a target, with an optional fixed argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public Object objectArgument;
        public string stringArgument;
        public float floatArgument;
        public int intArgument;
        public bool boolArgument;
        public int argumentKind; // 0 none or dynamic, 1 object, 2 string, 3 float, 4 int, 5 bool

        internal void Invoke(object[] dynamicArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            object[] args = argumentKind switch
            {
                1 => new object[] { objectArgument },
                2 => new object[] { stringArgument },
                3 => new object[] { floatArgument },
                4 => new object[] { intArgument },
                5 => new object[] { boolArgument },
                _ => dynamicArgs,
            };
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName) continue;
                    var ps = m.GetParameters();
                    object[] use = ps.Length == 0 ? null : args;
                    if (ps.Length != (use?.Length ?? 0)) continue;
                    if (use != null && ps.Where((p, i) => use[i] != null && !p.ParameterType.IsInstanceOfType(use[i])).Any()) continue;
                    try { m.Invoke(target, use); }
                    catch (TargetInvocationException ex) { Engine.Report(ex.InnerException ?? ex); }
                    return;
                }
            }
            Debug.LogError($"Invalid persistent call: {target.GetType().Name}.{methodName}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Host: wires a method as the Inspector would (with no fixed argument, the event's own arguments are passed).</summary>
        public void AddPersistentListener(Object target, string methodName) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        /// <summary>Host: wires a method with a fixed argument (an Object, string, float, int or bool).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            var call = new PersistentCall { target = target, methodName = methodName, hasArgument = true };
            switch (argument)
            {
                case Object o: call.objectArgument = o; call.argumentKind = 1; break;
                case string s: call.stringArgument = s; call.argumentKind = 2; break;
                case float f: call.floatArgument = f; call.argumentKind = 3; break;
                case int i: call.intArgument = i; call.argumentKind = 4; break;
                case bool b: call.boolArgument = b; call.argumentKind = 5; break;
                case null: call.argumentKind = 1; break;
                default: throw new ArgumentException("unsupported persistent argument " + argument.GetType());
            }
            m_PersistentCalls.Add(call);
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}
