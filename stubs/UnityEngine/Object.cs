// Stand-in for the Unity engine: UnityEngine.Object (fake null after Destroy, Instantiate with a
// serialization-like deep copy, Destroy at frame end, Find) and HideFlags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int nextId;
        internal int instanceId;
        internal bool destroyed;
        string m_Name = "";

        public Object()
        {
            instanceId = NextId();
            if (!(this is GameObject) && !(this is Component)) EngineLoop.RegisterAsset(this);
        }

        internal static int NextId() => ++nextId;
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Unity's rule: a destroyed object compares equal to null.
        static bool Same(Object a, Object b)
        {
            if (a is null) return b is null || b.destroyed;
            if (b is null) return a.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object x, Object y) => Same(x, y);
        public static bool operator !=(Object x, Object y) => !Same(x, y);
        public static implicit operator bool(Object exists) => !Same(exists, null);
        public override bool Equals(object other) => (other == null || other is Object) && Same(this, other as Object);
        public override int GetHashCode() => instanceId;

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (!(obj is null) && !obj.destroyed) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored and the call does just what DestroyImmediate(obj) does,
        /// whereas Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (!(go.transform.parentRaw is null)) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
        }

        public static Object FindObjectOfType(Type type) => EngineLoop.FindAll(type, false).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.FindAll(type, false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindAll(typeof(T), false).Cast<T>().ToArray();

        internal Object CloneMemberwise() => (Object)MemberwiseClone();
    }

    // Instantiate copies what Unity's serializer would copy. For the game's own types: public or
    // [SerializeField] fields of serializable types; [NonSerialized], delegate, dictionary and other
    // non-serializable fields keep the value the copy's constructor gave them. For the stand-in types
    // of this assembly: every field except delegates. Classes are deep-copied when [Serializable],
    // others stay shared; references into the copied hierarchy point at the copies, others stay.
#pragma warning disable SYSLIB0050   // TypeAttributes.Serializable / IsNotSerialized: the rules Unity's serializer follows
    sealed class Cloner
    {
        static readonly Assembly Stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        readonly Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        readonly List<(Component src, Component dst)> pairs = new List<(Component, Component)>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(parent is null) && parent == null) parent = null;
            var cloner = new Cloner();
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null) return cloner.CloneAsset(original);

            GameObject root = cloner.CloneTree(srcGo, null);
            foreach (var (src, dst) in cloner.pairs) cloner.CopyFields(src, dst);
            Transform st = srcGo.transform, rt = root.transform;
            if (parent is null) { rt.m_LocalPosition = st.position; rt.m_LocalRotation = st.rotation; }
            else
            {
                rt.SetParentRaw(parent);
                if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            }
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            root.name = srcGo.name + "(Clone)";
            if (root.activeInHierarchy) EngineLoop.RefreshTree(root);
            return original is GameObject ? root : (Object)cloner.map[original];
        }

        GameObject CloneTree(GameObject src, Transform parent)
        {
            var dst = new GameObject(src.name) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            Transform s = src.transform, d = dst.transform;
            if (!(parent is null)) d.SetParentRaw(parent);
            d.m_LocalPosition = s.m_LocalPosition; d.m_LocalRotation = s.m_LocalRotation; d.m_LocalScale = s.m_LocalScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                Component copy;
                try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (MissingMethodException) { copy = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType()); }
                if (copy is Behaviour b) b.m_Enabled = ((Behaviour)c).m_Enabled;
                copy.hideFlags = c.hideFlags;
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in s.children.ToArray()) CloneTree(child.gameObject, d);
            return dst;
        }

        Object CloneAsset(Object original)
        {
            Object copy = original.CloneMemberwise();
            copy.destroyed = false;
            copy.instanceId = Object.NextId();
            if (copy is ScriptableObject so) { so.awoken = false; so.onEnableCalled = false; }
            EngineLoop.RegisterAsset(copy);
            map[original] = copy;
            CopyFields(original, copy);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject s) { EngineLoop.Send(s, "Awake"); s.onEnableCalled = true; EngineLoop.Send(s, "OnEnable"); }
            return copy;
        }

        void CopyFields(object src, object dst)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src)));
        }

        object Copy(object v)
        {
            // A null field of a [Serializable] class stays null in the copy, whereas Unity's
            // serializer fills such a field with a new instance.
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return a.Clone();
                var r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i)), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var r = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) r.Add(Copy(e));
                return r;
            }
            if (!Serializable(t) || t.Assembly == Stubs && t.IsValueType) return v;
            // A class instance met twice is copied once, so fields that shared it in the original
            // still share one copy, whereas Unity's serializer, outside SerializeReference, gives
            // each field its own separate copy.
            if (map.TryGetValue(v, out var done)) return done;
            object copy = v;   // a struct arrives boxed: this box is already a private copy
            if (!t.IsValueType)
            {
                try { copy = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
                map[v] = copy;
            }
            CopyFields(v, copy);
            return copy;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == Stubs && t.IsValueType) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static readonly HashSet<Type> EngineBases = new HashSet<Type>
            { typeof(Object), typeof(GameObject), typeof(Component), typeof(Transform), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object) };

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !EngineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly == Stubs || !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }
    }
}
