// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (coroutines, Invoke) and
// ScriptableObject. Lifecycle messages are sent by EngineLoop.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetName() => m_GameObject?.name;
        internal override void SetName(string value) { if (!(m_GameObject is null)) m_GameObject.name = value; }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        /// <summary>
        /// This stub returns the attached Renderer, while in current Unity the renderer property is
        /// obsolete, fails to compile and throws, and GetComponent&lt;Renderer&gt;() is used
        /// instead.
        /// </summary>
        public Renderer renderer => GetComponent<Renderer>();
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => m_GameObject.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) EngineLoop.Refresh(mb);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !(m_GameObject is null) && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
        internal int coroutineCount;

        public Coroutine StartCoroutine(IEnumerator routine) => Scheduler.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? EngineLoop.FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return result is IEnumerator e ? Scheduler.Start(this, e, methodName) : null;
        }
        public void StopCoroutine(IEnumerator routine) => Scheduler.Stop(this, c => ReferenceEquals(c.root, routine));
        public void StopCoroutine(Coroutine routine) => Scheduler.Stop(this, c => ReferenceEquals(c, routine));
        public void StopCoroutine(string methodName) => Scheduler.Stop(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => Scheduler.Stop(this, c => true);

        public void Invoke(string methodName, float time) => Scheduler.AddInvoke(this, methodName, time, 0, false);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Scheduler.AddInvoke(this, methodName, time, repeatRate, true);
        public void CancelInvoke() => Scheduler.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Scheduler.CancelInvoke(this, methodName);
        public bool IsInvoking() => Scheduler.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Scheduler.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        internal bool awoken, onEnableCalled;

        public static ScriptableObject CreateInstance(string className)
        {
            Type t = null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types; }
                t = types.FirstOrDefault(x => x != null && (x.Name == className || x.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(x));
                if (t != null) break;
            }
            if (t == null) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(t);
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created.");
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.awoken = true;
            EngineLoop.Send(so, "Awake");
            if (!so.destroyed) { so.onEnableCalled = true; EngineLoop.Send(so, "OnEnable"); }
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
