// Stand-in for the Unity engine (coroutines and yield instructions): written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool finished;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    /// <summary>
    /// Unity's AsyncOperation also has progress, priority and allowSceneActivation; this stub keeps
    /// only isDone and completed.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone => done || Poll();
        /// <summary>
        /// A handler added after Complete has run is never called in this stub, whereas Unity calls
        /// a handler registered on a finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        /// <summary>True once the work has finished; subclasses look at their work here.</summary>
        protected virtual bool Poll() => false;
        protected internal void Complete() { if (done) return; done = true; completed?.Invoke(this); }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly object NextFrame = new object();
        static readonly object EndOfFrame = new object();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.finished)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Finish(c); Engine.Report(ex); return; }
                if (c.finished) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                c.yieldFrame = Time.frameCount;
                switch (y)
                {
                    case null:
                        c.waitingOn = NextFrame; return;
                    case WaitForSeconds w:
                        c.resumeTime = Time.time + w.seconds; c.waitingOn = w; return;
                    case WaitForEndOfFrame _:
                        c.waitingOn = EndOfFrame; return;
                    case Coroutine other:
                        if (other.finished) continue;
                        c.waitingOn = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.waitingOn = op; return;
                    case IEnumerator nested:
                        c.stack.Push(nested); continue;
                    default:
                        c.waitingOn = NextFrame; return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.finished = true;
            running.Remove(c);
            foreach (var waiter in running.Where(r => r.waitingOn == c).ToList()) { waiter.waitingOn = null; Step(waiter); }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (endOfFrame) return c.waitingOn == EndOfFrame;
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= c.resumeTime && Time.frameCount > c.yieldFrame;
                case Coroutine other: return other.finished;
                case AsyncOperation op: return op.isDone;
                default: return c.waitingOn == NextFrame && Time.frameCount > c.yieldFrame;
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.finished) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Step(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner && !routine.finished) Finish(routine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.Where(r => (object)r.owner == owner).ToList()) Finish(c);
        }

        internal static void Clear() => running.Clear();
    }
}
