// Stand-in for the Unity engine: legacy Animation, AnimationCurve and the Animator — states keep time; a legacy clip's curves
// (SetCurve) of a transform's local position and scale are applied each frame while it plays, and its last pose at its end;
// no other poses are applied.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, BasedOnRenderers = 1, CullCompletely = 2 }

    public class AnimationClip : Object
    {
        // Settable here (read-only in Unity) so that the host can describe the clips of the prefabs it builds.
        public float length { get; set; }
        public bool isLooping { get; set; }

        internal readonly List<(string path, string property, AnimationCurve curve)> curves = new List<(string, string, AnimationCurve)>();

        // Legacy clips: the curve drives a property ("localScale.x", "localPosition.y" ...) of the Transform at the path
        // below the animated object ("" for the object itself).
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (type == typeof(Transform)) curves.Add((relativePath, propertyName, curve));
        }

        internal void Sample(Transform root, float time)
        {
            foreach (var (path, property, curve) in curves)
            {
                Transform t = path.Length == 0 ? root : root.Find(path);
                if (t == null) continue;
                string[] parts = property.Split('.');
                Vector3 v = parts[0] == "localScale" ? t.localScale : t.localPosition;
                float value = curve.Evaluate(time);
                if (parts[1] == "x") v.x = value; else if (parts[1] == "y") v.y = value; else v.z = value;
                if (parts[0] == "localScale") t.localScale = v; else t.localPosition = v;
            }
        }
    }

    // Time runs from Time.time while the state plays; a non-looping state stops at its end and rewinds, as in Unity.
    [Serializable]
    public class AnimationState
    {
        float t, stamp;
        bool playing;

        public AnimationState(string name, AnimationClip clip) { this.name = name; this.clip = clip; stamp = Time.time; }

        public string name { get; private set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip != null ? clip.length : 0f;
        public float speed { get; set; } = 1f;
        public float time { get { Advance(); return t; } set { Advance(); t = value; } }

        internal bool IsPlaying { get { Advance(); return playing; } }
        internal void Start() { Advance(); playing = true; }
        internal void Stop() { playing = false; t = 0; stamp = Time.time; }

        void Advance()
        {
            float now = Time.time;
            if (playing && now > stamp)
            {
                t += (now - stamp) * speed;
                bool loop = clip != null && clip.isLooping && length > 0;
                if (loop) t = (t % length + length) % length;
                else if ((speed > 0 && t >= length) || (speed < 0 && t <= 0)) { playing = false; t = 0; }
            }
            stamp = now;
        }
    }

    public class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();   // a list of a [Serializable] type: Instantiate copies it

        AnimationState Find(string name) => states.Find(s => s.name == name);

        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                if (name == null) return null;
                AnimationState s = Find(name);
                if (s == null) states.Add(s = new AnimationState(name, clip != null && clip.name == name ? clip : null));
                return s;
            }
        }

        public bool isPlaying
        {
            get { foreach (AnimationState s in states) if (s.IsPlaying) return true; return false; }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState s = Find(newName);
            if (s != null) s.clip = clip; else states.Add(new AnimationState(newName, clip));
        }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null && Play(clip.name, mode);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null || state.clip == null) return false;   // Unity: "could not be played because it couldn't be found"
            foreach (AnimationState s in states) if (s != state) s.Stop();
            state.Start();
            if (state.clip.curves.Count > 0 && !posed.Contains(this)) posed.Add(this);
            return true;
        }

        // The animations whose clips have curves and have played: sampled once a frame (EngineLoop) while they play.
        static readonly List<Animation> posed = new List<Animation>();

        internal static void SampleAll()
        {
            for (int i = posed.Count - 1; i >= 0; i--)
            {
                Animation a = posed[i];
                AnimationState playing = a == null ? null : a.states.Find(s => s.IsPlaying && s.clip != null && s.clip.curves.Count > 0);
                if (playing != null) { playing.clip.Sample(a.transform, playing.time); continue; }
                // Its end: the clip's last pose stays.
                if (a != null) foreach (AnimationState s in a.states) if (s.clip != null && !s.clip.isLooping) s.clip.Sample(a.transform, s.clip.length);
                posed.RemoveAt(i);
            }
        }

        public void Stop() { foreach (AnimationState s in states) s.Stop(); }
        public void Stop(string name) => Find(name)?.Stop();
        public void Sample() { }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] k;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get => (Keyframe[])k.Clone();
            set { k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length => k.Length;
        public Keyframe this[int index] => k[index];

        // Cubic Hermite between neighbouring keys, clamped outside the first and last key.
        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        // Not Unity API: the layer names, set by whoever builds the controller (Unity reads them from the asset).
        public string[] layerNames = { "Base Layer" };
    }

    public struct AnimatorStateInfo
    {
        public bool loop { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; }
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get; set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
        public float weight { get; set; }
    }

    // Keeps its parameters; no state machine runs, so every layer reads as idle (no transition, no looping clip).
    public class Animator : Behaviour
    {
        // Kept outside the object's fields so that an Instantiate'd copy starts from default parameters, as in Unity.
        static readonly ConditionalWeakTable<Animator, Dictionary<int, object>> table = new ConditionalWeakTable<Animator, Dictionary<int, object>>();
        Dictionary<int, object> parameters => table.GetValue(this, _ => new Dictionary<int, object>());

        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized => enabled && gameObject.activeInHierarchy;
        public int layerCount => runtimeAnimatorController != null ? runtimeAnimatorController.layerNames.Length : 0;
        public string GetLayerName(int layerIndex) => runtimeAnimatorController.layerNames[layerIndex];

        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => parameters.TryGetValue(id, out object v) && v is int i ? i : 0;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out object v) && v is bool b && b;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default(AnimatorStateInfo);
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default(AnimatorTransitionInfo);
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        public void Update(float deltaTime) { }
        public void Rebind() { }
        public void Stop() { }

        // Unity hashes parameter and state names with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }
    }
}
