// Stand-in for the Unity engine: yield instructions, Coroutine, AsyncOperation and the scheduler that
// runs coroutines and Invoke timers inside EngineLoop.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Anything a coroutine can wait on until keepWaiting is false (CustomYieldInstruction, AsyncOperation,
    // and so a future WWW or UnityWebRequest operation).
    internal interface IAwaitable { bool keepWaiting { get; } }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator, IAwaitable
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction, IAwaitable
    {
        Action<AsyncOperation> onCompleted;
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        /// <summary>
        /// Stored only: nothing here reads it, so Complete finishes an operation even when it is
        /// false, whereas Unity holds a scene load at 0.9 progress until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else onCompleted += value; }
            remove => onCompleted -= value;
        }
        bool IAwaitable.keepWaiting => !isDone;

        // For the stand-ins that drive an operation (scene loading, web requests).
        public void SetProgress(float value) => progress = value;
        public void Complete()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
            onCompleted?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Awaitable }
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal List<Coroutine> waiters;
        internal Wait wait;
        internal int waitFrame;
        internal double resumeAt;
        internal IAwaitable awaited;
        internal bool running, stopped, done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner; this.root = root; this.methodName = methodName;
            stack.Push(root);
        }
    }

    internal static class Scheduler
    {
        sealed class InvokeEntry
        {
            public MonoBehaviour owner; public string name; public double due; public float rate; public bool repeat, cancelled;
        }

        static List<Coroutine> polled = new List<Coroutine>(), polledSpare = new List<Coroutine>();
        static List<Coroutine> endOfFrame = new List<Coroutine>(), endSpare = new List<Coroutine>();
        static readonly List<Coroutine> live = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        const double Eps = 1e-5;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_GameObject is null || !owner.m_GameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            live.Add(co);
            owner.coroutineCount++;
            Step(co);
            return co;
        }

        static bool OwnerAlive(Coroutine co) => !co.owner.destroyed && co.owner.m_GameObject.activeInHierarchy;

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine co)
        {
            co.running = true;
            try
            {
                while (true)
                {
                    if (co.stopped || !OwnerAlive(co)) { Finish(co); return; }
                    IEnumerator e = co.stack.Peek();
                    bool moved;
                    try { moved = e.MoveNext(); }
                    catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
                    if (co.stopped) { Finish(co); return; }
                    if (!moved)
                    {
                        co.stack.Pop();
                        if (co.stack.Count == 0) { Finish(co); return; }
                        continue;
                    }
                    object y = e.Current;
                    co.waitFrame = Time.frameCount;
                    switch (y)
                    {
                        case WaitForSeconds w:
                            co.wait = Coroutine.Wait.Seconds;
                            co.resumeAt = Time.s_Time + w.seconds;
                            polled.Add(co);
                            return;
                        case WaitForEndOfFrame _:
                            endOfFrame.Add(co);
                            return;
                        case Coroutine other:
                            if (other.done) continue;
                            (other.waiters ??= new List<Coroutine>()).Add(co);
                            return;
                        case IAwaitable a:
                            if (!a.keepWaiting) continue;
                            co.wait = Coroutine.Wait.Awaitable;
                            co.awaited = a;
                            polled.Add(co);
                            return;
                        case IEnumerator nested:
                            co.stack.Push(nested);
                            continue;
                        default:   // null, a number or anything else: the next frame
                            co.wait = Coroutine.Wait.Frame;
                            polled.Add(co);
                            return;
                    }
                }
            }
            finally { co.running = false; }
        }

        static void Finish(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            co.awaited = null;
            live.Remove(co);
            co.owner.coroutineCount--;
            var ws = co.waiters;
            co.waiters = null;
            if (ws != null) foreach (var w in ws) if (!w.done) Step(w);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            if (owner.coroutineCount == 0) return;
            var hits = live.FindAll(c => ReferenceEquals(c.owner, owner) && !c.stopped && match(c));
            foreach (var c in hits) c.stopped = true;
            foreach (var c in hits) if (!c.running) Finish(c);
        }

        // After Update: coroutines waiting on a frame, on time, or on an operation.
        internal static void Poll()
        {
            var list = polled;
            polled = polledSpare;
            int frame = Time.frameCount;
            foreach (var co in list)
            {
                if (co.done) continue;
                bool ready = false;
                if (co.waitFrame < frame)
                {
                    try
                    {
                        ready = co.wait == Coroutine.Wait.Frame
                             || co.wait == Coroutine.Wait.Seconds && Time.s_Time + Eps >= co.resumeAt
                             || co.wait == Coroutine.Wait.Awaitable && !co.awaited.keepWaiting;
                    }
                    catch (Exception ex) { Debug.LogException(ex); Finish(co); continue; }
                }
                if (ready) { co.awaited = null; Step(co); }
                else polled.Add(co);
            }
            list.Clear();
            polledSpare = list;
        }

        internal static void EndOfFrame()
        {
            var list = endOfFrame;
            endOfFrame = endSpare;
            foreach (var co in list) if (!co.done) Step(co);
            list.Clear();
            endSpare = list;
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay, float rate, bool repeat)
            => invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.s_Time + delay, rate = rate, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (var e in invokes) if (ReferenceEquals(e.owner, owner) && (name == null || e.name == name)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
            => invokes.Exists(e => !e.cancelled && ReferenceEquals(e.owner, owner) && (name == null || e.name == name));

        internal static void RunInvokes()
        {
            for (int i = 0, n = invokes.Count; i < n; i++)
            {
                var e = invokes[i];
                if (e.cancelled) continue;
                if (e.owner.destroyed) { e.cancelled = true; continue; }
                if (Time.s_Time + Eps < e.due) continue;
                if (e.repeat) e.due += Math.Max(e.rate, 0f); else e.cancelled = true;
                var m = EngineLoop.FindMethod(e.owner.GetType(), e.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
                else EngineLoop.Call(e.owner, m, null, false);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static void Reset()
        {
            foreach (var c in live) { c.done = true; c.stopped = true; }
            live.Clear(); polled.Clear(); endOfFrame.Clear(); invokes.Clear();
        }
    }
}
