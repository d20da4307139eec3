// Stand-in for the Unity engine (the player loop and the scene): written for this project, not Unity's code.
//
// Host entry points:
//   Engine.RunFrame()            one frame: Time advances 1/60 s; Input edges; pending Start; Update;
//                                coroutines; LateUpdate; layout; rect size changes; end-of-frame coroutines; destroys.
//   Engine.RunFrames(n)          n frames.
//   Engine.Dump(writer)          the screen as text: every object of the scene, one line each
//                                (path, world position, rect size, text, colour, sprite, line points).
//   Engine.Reset()               empties the scene and rewinds Time and Input (for tests).
//   Engine.exceptionRaised       raised for every exception a script throws (Unity logs them and goes on).
//   Engine.MakeAssetRoot(go)     takes an inactive object out of the scene: what is built under it stands for
//                                prefabs and other assets (never awake, not found by lookups, not dumped);
//                                Instantiate copies them into the scene.
// The device state is set on Input (Input.SetMousePosition, SetKey, ...) between frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<RectTransform, Vector2> rectSizes = new Dictionary<RectTransform, Vector2>();

        /// <summary>Raised for every exception a script message or coroutine throws.</summary>
        public static event Action<Exception> exceptionRaised;
        /// <summary>Run at the start of each frame, before any script (the stand-in's own systems).</summary>
        internal static event Action beforeScripts;

        // ---------------------------------------------------------------- scene registry
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);
        internal static int RootIndex(GameObject go) => roots.IndexOf(go);
        internal static void SetRootIndex(GameObject go, int index)
        {
            roots.Remove(go);
            roots.Insert(Mathf.Clamp(index, 0, roots.Count), go);
        }
        public static void MakeAssetRoot(GameObject go)
        {
            go.SetActive(false);
            if (go.tr.parentTransform != null) go.tr.SetParent(null, false);
            roots.Remove(go);
        }
        internal static GameObject[] Roots() => roots.Where(r => !r.destroyed).ToArray();
        internal static void AddScriptableObject(ScriptableObject so) => scriptables.Add(so);
        internal static IEnumerable<ScriptableObject> ScriptableObjects() => scriptables.Where(s => !s.destroyed).ToArray();

        /// <summary>Every live GameObject in hierarchy order.</summary>
        internal static List<GameObject> AllGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var r in roots.ToArray()) Collect(r, list);
            return list;
        }
        static void Collect(GameObject go, List<GameObject> list)
        {
            if (go.destroyed) return;
            list.Add(go);
            foreach (var c in go.tr.children.ToArray()) Collect(c.go, list);
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            AllGameObjects().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray())
                .OrderBy(b => ExecutionOrder(b.GetType())).ToArray();

        // ---------------------------------------------------------------- lifecycle
        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b && c.go.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (!b.destroyed && b.enabled && !b.enabledCalled && b.go.activeInHierarchy)
            {
                b.enabledCalled = true;
                Call(b, "OnEnable");
            }
        }

        static void Sleep(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            Call(b, "OnDisable");
        }

        /// <summary>After SetActive or a new parent: Awake/OnEnable or OnDisable through the subtree.</summary>
        internal static void RefreshActive(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
            {
                bool active = g.activeInHierarchy;
                foreach (var c in g.components.ToArray())
                {
                    if (!(c is Behaviour b) || b.destroyed) continue;
                    if (active) Wake(b);
                    else
                    {
                        Sleep(b);
                        if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void ParentChanged(GameObject go) => RefreshActive(go);

        internal static void RefreshBehaviour(Behaviour b)
        {
            if (!b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        // ---------------------------------------------------------------- destroy
        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + Mathf.Max(0, t)));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is Behaviour b) { Sleep(b); if (b is MonoBehaviour mb) Coroutines.StopAll(mb); }
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is Behaviour b && b.awoken && !b.destroyed) { b.awoken = false; Call(b, "OnDestroy"); }
                    if (go.tr.parentTransform != null) go.tr.parentTransform.children.Remove(go.tr);
                    else roots.Remove(go);
                    foreach (var g in all)
                    {
                        foreach (var c in g.components) c.destroyed = true;
                        g.destroyed = true;
                    }
                    break;
                // A Transform is removed here like any other component, whereas Unity refuses to
                // destroy a Transform and logs an error.
                case Component comp:
                    if (comp is Behaviour cb)
                    {
                        Sleep(cb);
                        if (cb is MonoBehaviour m) Coroutines.StopAll(m);
                        if (cb.awoken) { cb.awoken = false; Call(cb, "OnDestroy"); }
                    }
                    comp.go?.components.Remove(comp);
                    comp.destroyed = true;
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so.destroyed = true;
                    scriptables.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void ProcessDestroys(bool all)
        {
            var due = destroyQueue.Where(d => all || d.time <= Time.time).ToList();
            foreach (var d in due) destroyQueue.Remove(d);
            foreach (var d in due) DestroyNow(d.obj);
        }

        // ---------------------------------------------------------------- messages
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orderCache = new Dictionary<Type, int>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messageCache[(type, name)] = found;
            return found;
        }

        static int ExecutionOrder(Type type)
        {
            // Only the DefaultExecutionOrder attribute sets the order in this stub; Unity also
            // applies the script execution order set in its project settings.
            if (!orderCache.TryGetValue(type, out int order))
                orderCache[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        /// <summary>Calls a parameterless message if the object has it; an IEnumerator result of Start runs as a coroutine.</summary>
        internal static object Call(Object target, string name)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, null);
                if (name == "Start" && result is System.Collections.IEnumerator e && target is MonoBehaviour mb)
                    mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex) { Report(ex.InnerException ?? ex); return null; }
        }

        internal static void Report(Exception ex)
        {
            Debug.LogException(ex);
            exceptionRaised?.Invoke(ex);
        }

        // ---------------------------------------------------------------- the frame
        public static void RunFrames(int count) { for (int i = 0; i < count; i++) RunFrame(); }

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = Time.FrameLength;
            Time.unscaledTime += Time.FrameLength;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            beforeScripts?.Invoke();

            var behaviours = Behaviours();
            foreach (var b in behaviours)
            {
                if (b.started || !b.isActiveAndEnabled || !b.enabledCalled) continue;
                b.started = true;
                Call(b, "Start");
            }
            // This frame loop never sends FixedUpdate, unlike Unity, which calls it at each fixed
            // time step.
            RunMessage(behaviours, "Update");
            Coroutines.Resume(false);
            RunMessage(behaviours, "LateUpdate");
            UI.LayoutRebuilder.RebuildScene();
            CheckRectSizes();
            Coroutines.Resume(true);
            // Objects destroyed this frame are still alive while end-of-frame coroutines run.
            // Unity instead finishes pending destroys before rendering, and so before
            // WaitForEndOfFrame resumes.
            ProcessDestroys(false);
        }

        static void RunMessage(IEnumerable<MonoBehaviour> behaviours, string name)
        {
            foreach (var b in behaviours)
                if (b.started && b.isActiveAndEnabled && FindMessage(b.GetType(), name) != null)
                    Call(b, name);
        }

        static void CheckRectSizes()
        {
            foreach (var go in AllGameObjects())
            {
                if (!(go.tr is RectTransform rt) || !go.activeInHierarchy) continue;
                Vector2 size = rt.rect.size;
                if (rectSizes.TryGetValue(rt, out var old) && old == size) continue;
                bool known = rectSizes.ContainsKey(rt);
                rectSizes[rt] = size;
                if (!known) continue;
                foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                    if (b.isActiveAndEnabled) Call(b, "OnRectTransformDimensionsChange");
            }
            foreach (var dead in rectSizes.Keys.Where(k => k.destroyed).ToList()) rectSizes.Remove(dead);
        }

        /// <summary>Empties the scene (OnDisable/OnDestroy run), the destroy queue and the coroutines; rewinds Time and Input.</summary>
        public static void Reset()
        {
            ProcessDestroys(true);
            foreach (var r in roots.ToArray()) DestroyNow(r);
            foreach (var so in scriptables.ToArray()) DestroyNow(so);
            roots.Clear();
            destroyQueue.Clear();
            rectSizes.Clear();
            Coroutines.Clear();
            Time.frameCount = 0; Time.time = 0; Time.unscaledTime = 0; Time.timeScale = 1;
            Input.ResetDevice();
        }

        // ---------------------------------------------------------------- the screen as text
        public static void Dump(TextWriter writer)
        {
            foreach (var r in Roots()) DumpObject(r, writer, 0);
        }

        public static string Dump()
        {
            var sw = new StringWriter();
            Dump(sw);
            return sw.ToString();
        }

        static void DumpObject(GameObject go, TextWriter w, int depth)
        {
            var line = new System.Text.StringBuilder();
            line.Append(go.tr.GetPath());
            if (!go.activeSelf) { w.WriteLine(line.Append(" [inactive]").ToString()); return; }
            var p = go.tr.position;
            line.Append(FormattableString.Invariant($" pos=({Math.Round(p.x, 2) + 0.0},{Math.Round(p.y, 2) + 0.0})"));
            if (go.tr is RectTransform rt)
            {
                var s = rt.rect.size;
                line.Append(FormattableString.Invariant($" size=({s.x:0.##},{s.y:0.##})"));
            }
            var sc = go.tr.localScale;
            if (sc != Vector3.one) line.Append(FormattableString.Invariant($" scale=({Math.Round(sc.x, 2) + 0.0},{Math.Round(sc.y, 2) + 0.0})"));
            var rot = go.tr.eulerAngles.z;
            if (Mathf.Abs(rot) > 0.01f && Mathf.Abs(rot - 360) > 0.01f) line.Append(FormattableString.Invariant($" rot={rot:0.#}"));
            if (go.tag != "Untagged") line.Append(" tag=").Append(go.tag);
            foreach (var c in go.components)
            {
                if (c is Behaviour b && !b.enabled) continue;
                string info = c.DumpInfo();
                if (!string.IsNullOrEmpty(info)) line.Append(" | ").Append(info);
            }
            w.WriteLine(line.ToString());
            foreach (var c in go.tr.children.ToArray()) DumpObject(c.go, w, depth + 1);
        }
    }
}
