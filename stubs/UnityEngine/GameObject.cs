// Stand-in for the Unity engine: GameObject (components, activation, Find, SendMessage), LayerMask
// with the layer name table, and SendMessageOptions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool destroying;
        internal int sceneHandle;
        readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.HandleForNewObject;
            m_Transform = new Transform();
            Attach(m_Transform);
            EngineLoop.Register(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares strings. Unity
        /// instead reports an error when a tag that is not defined in its tag list is assigned or
        /// compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                Transform t = m_Transform;
                for (; ; t = t.parentRaw)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                    if (t.parentRaw is null) break;
                }
                return t.m_GameObject.sceneHandle != SceneManagement.SceneManager.AssetHandle;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) EngineLoop.RefreshTree(this);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) is null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour mb) EngineLoop.Refresh(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => components.Where(c => c is T).Cast<T>().ToArray();

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(type, includeInactive, list, true);
            return list.Count > 0 ? list[0] : null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            Collect(type, includeInactive, list, false);
            return list.ToArray();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        bool Collect(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) { into.Add(c); if (firstOnly) return true; }
            foreach (var child in m_Transform.children)
                if (child.m_GameObject.Collect(type, includeInactive, into, firstOnly)) return true;
            return false;
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; !(t is null); t = t.parentRaw)
                if (t.m_GameObject.activeInHierarchy && t.m_GameObject.GetComponent(type) is Component c) return c;
            return null;
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        // Active objects only; "a/b" matches an object b whose parent is a, "/a/b" needs a to be a root.
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (var go in EngineLoop.gameObjects)
            {
                if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go.m_Transform.parentRaw;
                int i = parts.Length - 2;
                for (; i >= 0 && !(t is null) && t.name == parts[i]; i--) t = t.parentRaw;
                if (i < 0 && (!name.StartsWith("/") || t is null)) return go;
            }
            return null;
        }

        public void SendMessage(string methodName) => EngineLoop.SendMessage(this, methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => EngineLoop.SendMessage(this, methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => EngineLoop.SendMessage(this, methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => EngineLoop.SendMessage(this, methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => EngineLoop.SendMessage(this, methodName, parameter, options, true);
    }

    public struct LayerMask
    {
        // Unity's built-in layers plus the user layers the game asks for by name (settable by the host).
        public static readonly string[] Names = new string[32];
        static LayerMask()
        {
            string[] known = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
                               "GUI", "maskedContent", "messages", "tempWindowAcquire" };
            for (int i = 0; i < 32; i++) Names[i] = i < known.Length ? known[i] : "";
        }

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";
    }
}
