// Stand-in for iTween: each tween is an iTween component on its target, driven by Time.deltaTime in Update over
// the hash keys the callers pass (matched in any casing), with iTween's easing curves and loop types used by the
// game, "onupdate"/"oncomplete" sent by SendMessage, Stop and Count.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeOutCubic, easeOutSine, easeInOutSine, easeOutExpo }
    public enum LoopType { none, loop, pingPong }

    static readonly List<iTween> live = new List<iTween>();   // every running tween, on active objects or not

    string type, method;
    Hashtable args;
    float duration, delay, waited, elapsed;
    EaseType ease;
    LoopType loop;
    bool isLocal, started, reverse, stopped;
    Vector3 fromVector, toVector;
    Vector3[] path;
    Color fromColor, toColor;
    object fromValue, toValue;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0) Debug.LogError("iTween.Hash: an odd number of arguments (" + args.Length + ")");
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, "move", "to");
    public static void MoveBy(GameObject target, Hashtable args) => Launch(target, args, "move", "by");
    public static void MoveAdd(GameObject target, Hashtable args) => Launch(target, args, "move", "add");
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, "scale", "to");
    public static void RotateBy(GameObject target, Hashtable args) => Launch(target, args, "rotate", "by");
    public static void ColorTo(GameObject target, Hashtable args) => Launch(target, args, "color", "to");
    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, args, "value", "to");

    public static void Stop() { foreach (iTween t in live.ToArray()) if (t != null) t.Dispose(); live.Clear(); }
    public static void Stop(GameObject target) { foreach (iTween t in Tweens(target)) t.Dispose(); }
    // type is matched at the start of the tween's type and method, e.g. "mov" stops MoveTo and MoveBy, "val" ValueTo.
    public static void Stop(GameObject target, string type)
    {
        foreach (iTween t in Tweens(target))
            if ((t.type + t.method).StartsWith(type ?? "", StringComparison.OrdinalIgnoreCase)) t.Dispose();
    }
    public static int Count(GameObject target) => Tweens(target).Length;

    static iTween[] Tweens(GameObject target) => target == null ? new iTween[0] : target.GetComponents<iTween>().Where(t => !t.stopped).ToArray();

    static void Launch(GameObject target, Hashtable args, string type, string method)
    {
        if (target == null) { Debug.LogError("iTween: no target for " + type + method); return; }
        var clean = new Hashtable();
        // Only the keys read below take effect. Other iTween keys, such as speed, ignoretimescale,
        // onstart and orienttopath, are copied but never read, so a tween given a speed still
        // lasts for "time" (1 s by default).
        foreach (DictionaryEntry e in args) clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
        // Earlier tweens on the target keep running beside the new one, even of the same type and
        // method. iTween instead checks for a running tween of the same type and method and stops
        // one of the two.
        iTween t = target.AddComponent<iTween>();
        live.RemoveAll(x => x == null);
        live.Add(t);
        t.type = type;
        t.method = method;
        t.args = clean;
        t.duration = clean.Contains("time") ? Convert.ToSingle(clean["time"]) : 1f;
        t.delay = clean.Contains("delay") ? Convert.ToSingle(clean["delay"]) : 0f;
        t.isLocal = clean.Contains("islocal") && Convert.ToBoolean(clean["islocal"]);
        t.ease = ParseEnum(clean["easetype"], EaseType.easeOutExpo);
        t.loop = ParseEnum(clean["looptype"], LoopType.none);
        if (t.delay <= 0) t.Begin();
    }

    static T ParseEnum<T>(object value, T fallback) where T : struct
    {
        if (value is T v) return v;
        return value is string s && Enum.TryParse(s, true, out T parsed) ? parsed : fallback;
    }

    void Update()
    {
        if (stopped) return;
        float dt = Time.deltaTime;
        if (!started)
        {
            waited += dt;
            if (waited < delay) return;
            dt = waited - delay;
            Begin();
        }
        elapsed += dt;
        if (elapsed < duration) { Apply(Progress); Callback("onupdate"); return; }
        if (loop == LoopType.none)
        {
            Apply(1f);
            Callback("onupdate");
            Dispose();
            Callback("oncomplete");
            return;
        }
        elapsed = duration > 0 ? elapsed % duration : 0f;
        if (loop == LoopType.pingPong) reverse = !reverse;
        Apply(Progress);
        Callback("onupdate");
    }

    // The start values are read when the tween starts, after its delay.
    void Begin()
    {
        started = true;
        Transform tr = transform;
        switch (type)
        {
            case "move":
                fromVector = isLocal ? tr.localPosition : tr.position;
                if (method == "to" && args["path"] != null) { path = PathPoints(); break; }
                if (method == "to") toVector = Target("position", fromVector);
                else
                {
                    Vector3 amount = Target("amount", Vector3.zero);
                    if (method == "by" && !isLocal) amount = tr.rotation * amount;
                    toVector = fromVector + amount;
                }
                break;
            case "scale":
                fromVector = tr.localScale;
                toVector = Target("scale", fromVector);
                break;
            case "rotate":
                fromVector = isLocal ? tr.localEulerAngles : tr.eulerAngles;
                toVector = fromVector + Target("amount", Vector3.zero) * 360f;
                break;
            case "color":
                // Only this object's own Renderer material is tinted. iTween's ColorTo also tints
                // the children unless includechildren is false.
                Renderer r = GetComponent<Renderer>();
                fromColor = r != null && r.material != null ? r.material.color : Color.white;
                toColor = args["color"] is Color c ? c : fromColor;
                break;
            case "value":
                fromValue = args["from"];
                toValue = args["to"];
                break;
        }
    }

    // A Vector3 (or a Transform's position/scale) under key, with "x", "y", "z" overriding single components.
    Vector3 Target(string key, Vector3 current)
    {
        Vector3 v = current;
        object o = args[key];
        if (o is Vector3 v3) v = v3;
        else if (o is Vector2 v2) v = new Vector3(v2.x, v2.y, current.z);
        else if (o is Transform t) v = key == "scale" ? t.localScale : isLocal ? t.localPosition : t.position;
        if (args.Contains("x")) v.x = Convert.ToSingle(args["x"]);
        if (args.Contains("y")) v.y = Convert.ToSingle(args["y"]);
        if (args.Contains("z")) v.z = Convert.ToSingle(args["z"]);
        return v;
    }

    Vector3[] PathPoints()
    {
        object o = args["path"];
        Vector3[] points = o is Vector3[] vs ? vs : o is Transform[] ts ? ts.Select(t => isLocal ? t.localPosition : t.position).ToArray() : new Vector3[0];
        bool moveToPath = !args.Contains("movetopath") || Convert.ToBoolean(args["movetopath"]);
        if (moveToPath && (points.Length == 0 || points[0] != fromVector)) points = new[] { fromVector }.Concat(points).ToArray();
        return points;
    }

    void Apply(float e)
    {
        Transform tr = transform;
        switch (type)
        {
            case "move":
                Vector3 p = path != null ? OnPath(path, e) : Lerp(fromVector, toVector, e);
                if (isLocal) tr.localPosition = p; else tr.position = p;
                break;
            case "scale":
                tr.localScale = Lerp(fromVector, toVector, e);
                break;
            case "rotate":
                if (isLocal) tr.localEulerAngles = Lerp(fromVector, toVector, e); else tr.eulerAngles = Lerp(fromVector, toVector, e);
                break;
            case "color":
                Renderer r = GetComponent<Renderer>();
                if (r != null && r.material != null)
                    r.material.color = new Color(Mix(fromColor.r, toColor.r, e), Mix(fromColor.g, toColor.g, e), Mix(fromColor.b, toColor.b, e), Mix(fromColor.a, toColor.a, e));
                break;
        }
    }

    object CurrentValue(float e)
    {
        switch (fromValue)
        {
            case Vector3 v3: return Lerp(v3, toValue is Vector3 to3 ? to3 : v3, e);
            case Vector2 v2: return (Vector2)Lerp(v2, toValue is Vector2 to2 ? to2 : v2, e);
            case Color c:
                Color tc = toValue is Color toC ? toC : c;
                return new Color(Mix(c.r, tc.r, e), Mix(c.g, tc.g, e), Mix(c.b, tc.b, e), Mix(c.a, tc.a, e));
            case Rect r:
                Rect tr = toValue is Rect toR ? toR : r;
                return new Rect(Mix(r.x, tr.x, e), Mix(r.y, tr.y, e), Mix(r.width, tr.width, e), Mix(r.height, tr.height, e));
            default: return Mix(Convert.ToSingle(fromValue ?? 0f), Convert.ToSingle(toValue ?? 0f), e);
        }
    }

    void Callback(string name)
    {
        if (!(args[name] is string message) || message.Length == 0) return;
        GameObject target = args[name + "target"] as GameObject ?? gameObject;
        object value = name == "onupdate" && type == "value" ? CurrentValue(Progress) : args[name + "params"];
        if (target != null) target.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
    }

    // The eased position of the current leg (a ping-pong's way back runs from 1 to 0).
    float Progress
    {
        get
        {
            float p = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1f;
            return Ease(reverse ? 1f - p : p);
        }
    }

    void Dispose()
    {
        stopped = true;
        live.Remove(this);
        Destroy(this);
    }

    void OnDestroy() => live.Remove(this);

    float Ease(float t)
    {
        t = Mathf.Clamp01(t);
        switch (ease)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
            default: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
        }
    }

    static float Mix(float a, float b, float e) => a + (b - a) * e;
    static Vector3 Lerp(Vector3 a, Vector3 b, float e) => new Vector3(Mix(a.x, b.x, e), Mix(a.y, b.y, e), Mix(a.z, b.z, e));

    // A Catmull-Rom curve through the points, its ends continued straight.
    static Vector3 OnPath(Vector3[] pts, float e)
    {
        if (pts.Length == 0) return Vector3.zero;
        if (pts.Length == 1) return pts[0];
        int segments = pts.Length - 1;
        float f = Mathf.Clamp01(e) * segments;
        int i = Math.Min((int)f, segments - 1);
        float u = f - i;
        Vector3 p1 = pts[i], p2 = pts[i + 1];
        Vector3 p0 = i > 0 ? pts[i - 1] : p1 * 2f - p2;
        Vector3 p3 = i + 2 < pts.Length ? pts[i + 2] : p2 * 2f - p1;
        return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (-p0 + p2) * u + 2f * p1);
    }
}
