// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, styles, Event) and Gizmos — draws nothing. The frame
// loop calls OnGUI with the engine's events (GUIEvents); a button is pressed by the finger's touch (the mouse) going down and up
// inside it. GUILayout lays its controls out in the plainest way: a horizontal group left to right, any other top to bottom, each
// control in the size its MinWidth/MinHeight give (else a line of its text); GUI's rects are in pixels from the top left of their
// window, area or scroll view. Fields return their input.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type { get; set; } = EventType.Layout;
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        // In GUI pixels: from the top left of the screen.
        public Vector2 mousePosition { get; set; }
    }

    // Not Unity API: the OnGUI calls of a frame and the layout of one call's controls.
    public static class GUIEvents
    {
        // A layout group: where it starts (screen pixels from the top left), the room its controls took so far, the origin of
        // GUI's rects in it and what of it is seen.
        class Group
        {
            public bool row, placed, scroll;
            public Vector2 at, used, size, origin;
            public Rect clip;
        }

        static readonly Stack<Group> groups = new Stack<Group>();
        static Rect? hot; // the button that the mouse went down in
        static readonly List<(bool button, string text, Rect rect)> drawing = new List<(bool, string, Rect)>();

        // The buttons and labels with a text that the last repaint drew, where they are seen (GUI pixels).
        public static IReadOnlyList<(bool button, string text, Rect rect)> Shown { get; private set; } = new (bool, string, Rect)[0];

        // The frame's events, as the engine sends them to each OnGUI: the first touch's down and up (the mouse's), the keys
        // pressed, each after a layout, then a layout and a repaint.
        internal static void Run(List<MonoBehaviour> receivers, IEnumerable<KeyCode> keysDown)
        {
            var events = new List<Event>();
            if (Input.touchCount > 0 && Input.simulateMouseWithTouches)
            {
                Touch touch = Input.GetTouch(0);
                var at = new Vector2(touch.position.x, Screen.height - touch.position.y);
                if (touch.phase == TouchPhase.Began) events.Add(new Event { type = EventType.MouseDown, mousePosition = at });
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) events.Add(new Event { type = EventType.MouseUp, mousePosition = at });
            }
            foreach (KeyCode key in keysDown) events.Add(new Event { type = EventType.KeyDown, keyCode = key });
            events.Add(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                Pass(receivers, new Event { type = EventType.Layout, mousePosition = e.mousePosition });
                if (e.type == EventType.Repaint) drawing.Clear();
                Pass(receivers, e);
                if (e.type == EventType.Repaint) Shown = drawing.ToArray();
                if (e.type == EventType.MouseUp) hot = null;
            }
        }

        static void Pass(List<MonoBehaviour> receivers, Event e)
        {
            foreach (MonoBehaviour b in receivers)
            {
                if (!EngineLoop.Runnable(b)) continue;
                Event.current = e;
                GUI.skin = null;
                groups.Clear();
                groups.Push(new Group { clip = new Rect(0, 0, Screen.width, Screen.height) });
                EngineLoop.Send(b, "OnGUI");
            }
        }

        static Group Top => groups.Peek();
        static Vector2 NextAt => Top.row ? new Vector2(Top.at.x + Top.used.x, Top.at.y) : new Vector2(Top.at.x, Top.at.y + Top.used.y);

        static Rect Intersect(Rect a, Rect b)
        {
            float x = Mathf.Max(a.xMin, b.xMin), y = Mathf.Max(a.yMin, b.yMin);
            return new Rect(x, y, Mathf.Max(0, Mathf.Min(a.xMax, b.xMax) - x), Mathf.Max(0, Mathf.Min(a.yMax, b.yMax) - y));
        }

        // A line of the text: 20 pixels high, or its style's font size and a pixel; 10 pixels a character wide.
        internal static Vector2 Size(string text, GUILayoutOption[] options, GUIStyle style = null) =>
            Given(options, new Vector2(10f * (text ?? "").Length, style != null && style.fontSize > 0 ? style.fontSize + 1 : 20f));

        static Vector2 Given(GUILayoutOption[] options, Vector2 size)
        {
            foreach (GUILayoutOption option in options ?? new GUILayoutOption[0])
                if (option.height) size.y = option.value; else size.x = option.value;
            return size;
        }

        // The room of the next control of a GUILayout group (screen pixels).
        internal static Rect Next(Vector2 size)
        {
            var rect = new Rect(NextAt, size);
            Group g = Top;
            g.used = g.row ? new Vector2(g.used.x + size.x, Mathf.Max(g.used.y, size.y)) : new Vector2(Mathf.Max(g.used.x, size.x), g.used.y + size.y);
            return rect;
        }

        internal static void Space(float pixels) => Next(Top.row ? new Vector2(pixels, 0) : new Vector2(0, pixels));

        // A GUI rect on the screen: from the origin of its window, area or scroll view.
        internal static Rect OnScreen(Rect rect) => new Rect(rect.x + Top.origin.x, rect.y + Top.origin.y, rect.width, rect.height);
        internal static Rect FromOrigin(Rect rect) => new Rect(rect.x - Top.origin.x, rect.y - Top.origin.y, rect.width, rect.height);

        // A GUILayout group (placed in its parent at its end): a row or a column, or a scroll view of that size whose content moves by the scroll.
        internal static void BeginLayout(bool row, GUILayoutOption[] options, Vector2? scroll = null)
        {
            Vector2 at = NextAt, size = Given(options, Vector2.zero);
            var g = new Group { row = row, placed = true, scroll = scroll.HasValue, at = at, size = size, origin = Top.origin, clip = Top.clip };
            if (g.scroll)
            {
                g.clip = Intersect(Top.clip, new Rect(at, size));
                g.at = g.origin = at - scroll.Value;
            }
            groups.Push(g);
        }

        // A window, area or GUI scroll view: a column at that screen rect (its content moved by the scroll), not placed in its parent.
        internal static void BeginArea(Rect screenRect, Vector2 scroll = default(Vector2))
        {
            Vector2 at = new Vector2(screenRect.x, screenRect.y) - scroll;
            groups.Push(new Group { at = at, origin = at, clip = Intersect(Top.clip, screenRect) });
        }

        internal static void End()
        {
            if (groups.Count < 2) return;
            Group g = groups.Pop();
            if (g.placed) Next(g.scroll ? g.size : new Vector2(Mathf.Max(g.used.x, g.size.x), Mathf.Max(g.used.y, g.size.y)));
        }

        // A control at that screen rect: drawn (kept for the host when the repaint draws it) and, for a button, pressed when the
        // mouse goes up inside it after it went down there.
        internal static bool Control(Rect rect, string text, bool button)
        {
            Rect seen = Intersect(rect, Top.clip);
            if (seen.width <= 0 || seen.height <= 0) return false;
            Event e = Event.current;
            if (e.type == EventType.Repaint && (button || !string.IsNullOrEmpty(text))) drawing.Add((button, text ?? "", seen));
            if (!button || !GUI.enabled || !seen.Contains(e.mousePosition)) return false;
            if (e.type == EventType.MouseDown) hot = rect;
            return e.type == EventType.MouseUp && hot == rect;
        }
    }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; } = "";
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font;
            fixedWidth = other.fixedWidth;
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public float fixedWidth { get; set; }
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();
        public GUIStyle verticalSlider { get; set; } = new GUIStyle();
        public GUIStyle verticalSliderThumb { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal readonly bool height;
        internal readonly float value;
        internal GUILayoutOption(bool height, float value) { this.height = height; this.value = value; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin builtinSkin, currentSkin;
        // Each OnGUI call starts with the built-in skin.
        public static GUISkin skin { get => currentSkin ?? (currentSkin = builtinSkin ?? (builtinSkin = ScriptableObject.CreateInstance<GUISkin>())); set => currentSkin = value; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;

        public static void Box(Rect position, string text) => GUIEvents.Control(GUIEvents.OnScreen(position), text, false);
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, text);
        public static void Box(Rect position, GUIContent content) => Box(position, content.text);
        public static void Box(Rect position, Texture image) { }
        public static void Label(Rect position, string text) => Box(position, text);
        public static void Label(Rect position, string text, GUIStyle style) => Box(position, text);
        public static void Label(Rect position, GUIContent content) => Box(position, content.text);
        public static bool Button(Rect position, string text) => GUIEvents.Control(GUIEvents.OnScreen(position), text, true);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, text);
        public static bool Button(Rect position, GUIContent content) => Button(position, content.text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Button(position, content.text);
        public static bool Toggle(Rect position, bool value, string text) => Button(position, text) ? !value : value;
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => selected;

        // The window's function draws its controls from the window's top left.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Box(clientRect, text);
            GUIEvents.BeginArea(GUIEvents.OnScreen(clientRect));
            func(id);
            GUIEvents.End();
            return clientRect;
        }

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, text);
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => BeginScrollView(position, scrollPosition, viewRect, false, false);

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            GUIEvents.BeginArea(GUIEvents.OnScreen(position), scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView() => GUIEvents.End();
    }

    public static class GUILayout
    {
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(false, minWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(true, minHeight);

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, null, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUIEvents.Control(GUIEvents.Next(GUIEvents.Size(text, options, style)), text, false);
        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, null, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIEvents.Control(GUIEvents.Next(GUIEvents.Size(text, options, style)), text, true);
        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, null, options);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => TextField(text, options);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { GUIEvents.Next(GUIEvents.Size(text, options, style)); return text; }
        public static void Space(float pixels) => GUIEvents.Space(pixels);
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUIEvents.BeginLayout(true, options);
        public static void EndHorizontal() => GUIEvents.End();
        public static void BeginVertical(params GUILayoutOption[] options) => GUIEvents.BeginLayout(false, options);
        public static void EndVertical() => GUIEvents.End();
        public static void BeginArea(Rect screenRect) => GUIEvents.BeginArea(GUIEvents.OnScreen(screenRect));
        public static void EndArea() => GUIEvents.End();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUIEvents.BeginLayout(false, options, scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView() => GUIEvents.End();
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(GUIContent content, GUIStyle style) => GUIEvents.FromOrigin(GUIEvents.Next(GUIEvents.Size(content.text, null, style)));
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
