// Stand-in for the Unity engine: the player loop (not a Unity API). The host calls Frame() once per
// frame; it also keeps the registry of live objects and sends the lifecycle messages by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FrameTime = 1f / 30f;
        public static bool QuitRequested { get; set; }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        /// <summary>
        /// Assets are held weakly, so an asset the program no longer references can drop out of
        /// FindAll after a garbage collection, whereas Unity keeps such an object until it is
        /// destroyed or unused assets are unloaded.
        /// </summary>
        static readonly List<WeakReference<Object>> assets = new List<WeakReference<Object>>();
        static int assetsPruneAt = 1024;
        static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        static int deferDepth;
        static readonly List<GameObject> touched = new List<GameObject>();

        // One frame in Unity's order.
        public static void Frame()
        {
            // Each frame is given the fixed FrameTime, not a measured duration, while Unity
            // derives deltaTime from the real time between frames; this loop also never sends
            // FixedUpdate, which Unity does.
            Time.Advance(FrameTime);
            SceneManager.ProcessPending();
            RunStarts();
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (b.started && Runnable(b)) Send(b, "Update");
            }
            Animation.SampleAll();
            NativeMessages.Deliver();
            Networking.UnityWebRequest.PumpAll();
            Scheduler.Poll();
            Scheduler.RunInvokes();
            // What the frame's updates added starts before its first LateUpdate, in the same frame as its Awake (the engine's
            // delayed calls after Update).
            RunStarts();
            n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (b.started && Runnable(b)) Send(b, "LateUpdate");
            }
            // The GUI's events, after the frame's updates (the engine's OnGUI, before the end of the frame).
            var receivers = behaviours.FindAll(b => b.started && Runnable(b) && FindMethod(b.GetType(), "OnGUI", 0) != null);
            if (receivers.Count > 0) GUIEvents.Run(receivers, Input.KeysDown);
            Scheduler.EndOfFrame();
            ProcessDestroys();
            Input.EndFrame();
        }

        internal static bool Runnable(MonoBehaviour b) => !b.destroyed && b.m_Enabled && b.onEnableCalled && b.m_GameObject.activeInHierarchy;

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                int n = behaviours.Count;
                for (int i = 0; i < n; i++)
                {
                    var b = behaviours[i];
                    if (b.started || !b.awoken || !Runnable(b)) continue;
                    b.started = true;
                    any = true;
                    Send(b, "Start");
                }
                if (!any) break;
            }
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent and nothing is torn down, whereas Unity, on quitting,
            // also destroys the scene's objects so that they get OnDisable and OnDestroy.
            foreach (var b in behaviours.ToArray()) if (b.awoken && !b.destroyed) Send(b, "OnApplicationQuit");
            QuitRequested = true;
        }

        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToArray()) if (b.awoken && !b.destroyed && b.m_GameObject.activeInHierarchy) SendArg(b, "OnApplicationPause", paused);
            foreach (var b in behaviours.ToArray()) if (b.awoken && !b.destroyed && b.m_GameObject.activeInHierarchy) SendArg(b, "OnApplicationFocus", !paused);
        }

        // Creates objects that are prefabs rather than scene objects: not in any scene, never awake or
        // updated, not found by Find/FindObjectsOfType; Instantiate makes live copies of them.
        public static T BuildPrefab<T>(Func<T> build)
        {
            bool was = SceneManager.buildingAsset;
            SceneManager.buildingAsset = true;
            try { return build(); }
            finally { SceneManager.buildingAsset = was; }
        }

        // For tests: forgets every object (no messages), pending work, scenes and time.
        public static void Reset()
        {
            foreach (var go in gameObjects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            foreach (var w in assets) if (w.TryGetTarget(out var o)) o.destroyed = true;
            gameObjects.Clear(); behaviours.Clear(); assets.Clear(); destroyQueue.Clear(); touched.Clear();
            deferDepth = 0;
            Scheduler.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
            if (deferDepth > 0) touched.Add(go);
        }

        internal static void RegisterAsset(Object o)
        {
            assets.Add(new WeakReference<Object>(o));
            if (assets.Count >= assetsPruneAt) { PruneAssets(); assetsPruneAt = Math.Max(1024, assets.Count * 2); }
        }

        internal static void PruneAssets() => assets.RemoveAll(w => !w.TryGetTarget(out var o) || o.destroyed);

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (var go in gameObjects)
            {
                if (go.destroyed || !includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var w in assets)
                if (w.TryGetTarget(out var o) && !o.destroyed && type.IsInstanceOfType(o)) result.Add(o);
            return result;
        }

        // ---- activation: Awake, OnEnable, OnDisable ----

        // Scene building defers Awake/OnEnable until all the scene's objects exist, as a scene load does.
        internal static void BeginDefer() => deferDepth++;
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = touched.ToArray();
            touched.Clear();
            foreach (var go in list) if (!go.destroyed) RefreshTree(go);
        }

        internal static void RefreshTree(GameObject go)
        {
            if (deferDepth > 0) { touched.Add(go); return; }
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Refresh(mb);
            if (go.transform.children.Count > 0)
                foreach (var child in go.transform.children.ToArray()) RefreshTree(child.m_GameObject);
        }

        internal static void Refresh(MonoBehaviour b)
        {
            var go = b.m_GameObject;
            if (b.destroyed || go is null) return;
            if (deferDepth > 0) { touched.Add(go); return; }
            if (go.destroying || !go.activeInHierarchy)
            {
                if (b.onEnableCalled) { b.onEnableCalled = false; Send(b, "OnDisable"); }
                if (b.coroutineCount > 0) Scheduler.Stop(b, c => true);
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed || !go.activeInHierarchy) return;
            }
            if (b.m_Enabled != b.onEnableCalled)
            {
                b.onEnableCalled = b.m_Enabled;
                Send(b, b.m_Enabled ? "OnEnable" : "OnDisable");
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, delay <= 0 ? double.NegativeInfinity : Time.s_Time + delay));

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 16 && destroyQueue.Count > 0; pass++)
            {
                var due = destroyQueue.FindAll(d => d.due <= Time.s_Time + 1e-5);
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(d => d.due <= Time.s_Time + 1e-5);
                foreach (var d in due) DestroyNow(d.obj);
            }
            destroyQueue.RemoveAll(d => d.obj.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case MonoBehaviour mb:
                    if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                    if (mb.coroutineCount > 0) Scheduler.Stop(mb, c => true);
                    if (mb.awoken) Send(mb, "OnDestroy");
                    mb.m_GameObject?.components.Remove(mb);
                    mb.destroyed = true;
                    break;
                case Component c:
                    c.m_GameObject?.components.Remove(c);
                    c.destroyed = true;
                    break;
                case ScriptableObject so:
                    if (so.onEnableCalled) { so.onEnableCalled = false; Send(so, "OnDisable"); }
                    if (so.awoken) Send(so, "OnDestroy");
                    so.destroyed = true;
                    break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.destroying) return;
            var all = new List<GameObject>();
            void Collect(GameObject g) { all.Add(g); foreach (var ch in g.transform.children) Collect(ch.m_GameObject); }
            Collect(root);
            foreach (var g in all) g.destroying = true;
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                        if (mb.coroutineCount > 0) Scheduler.Stop(mb, x => true);
                    }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
            root.transform.SetParentRaw(null);
            foreach (var g in all)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        // All methods of that name (static ones too: the engine's messages reach them) declared below the engine's base classes, most derived first.
        static MethodInfo[] Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
            return methodCache[(type, name)] = list.ToArray();
        }

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            foreach (var m in Methods(type, name)) if (m.GetParameters().Length == argc) return m;
            return null;
        }

        // Calls a message the way the engine does: exceptions are logged; an IEnumerator result runs as
        // a coroutine (not for Invoke).
        internal static object Call(Object target, MethodInfo m, object[] args, bool startCoroutine = true)
        {
            try
            {
                object result = m.Invoke(target, args);
                if (startCoroutine && result is IEnumerator e && target is MonoBehaviour mb) return Scheduler.Start(mb, e, m.Name);
                return result;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
            return null;
        }

        internal static void Send(Object target, string message)
        {
            var m = FindMethod(target.GetType(), message, 0);
            if (m != null) Call(target, m, null);
        }

        static void SendArg(Object target, string message, bool arg)
        {
            foreach (var m in Methods(target.GetType(), message))
            {
                var ps = m.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType == typeof(bool)) { Call(target, m, new object[] { arg }); return; }
                if (ps.Length == 0) { Call(target, m, null); return; }
            }
        }

        // SendMessage: every MonoBehaviour of an active object; a receiver may ignore the argument.
        internal static bool SendMessage(GameObject go, string name, object value, SendMessageOptions options, bool broadcast = false)
        {
            bool received = Deliver(go, name, value, broadcast);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError((broadcast ? "BroadcastMessage " : "SendMessage ") + name + " has no receiver!");
            return received;
        }

        static bool Deliver(GameObject go, string name, object value, bool broadcast)
        {
            bool received = false;
            if (go.destroyed || !go.activeInHierarchy) return false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                MethodInfo zero = null, one = null;
                foreach (var m in Methods(mb.GetType(), name))
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 0) zero ??= m;
                    else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
                }
                MethodInfo pick = value == null ? zero ?? one : one ?? zero;
                if (pick == null) continue;
                received = true;
                Call(mb, pick, pick.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (broadcast)
                foreach (var child in go.transform.children.ToArray()) received |= Deliver(child.m_GameObject, name, value, true);
            return received;
        }
    }
}
