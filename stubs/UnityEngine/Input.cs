// Stand-in for the Unity engine: Input, Touch, TouchPhase, KeyCode — a scriptable input state the host feeds.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2, Menu = 319,
    }

    // Unity's members read the state of the current frame. The host changes it between frames through
    // the feed members (TouchDown/TouchMove/TouchUp, KeyDown/KeyUp, Wheel)
    // and the frame loop calls EndFrame after each frame, which drops the one-frame states (Began/Ended, key up...).
    public static class Input
    {
        static readonly List<Touch> touchList = new List<Touch>();
        static float wheel;
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();

        // Unity's phone player turns the first touch into mouse button 0 (simulateMouseWithTouches).
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool mousePresent { get; set; }
        public static string inputString { get; private set; } = "";

        public static Touch[] touches => touchList.ToArray();
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];

        public static Vector3 mousePosition =>
            simulateMouseWithTouches && touchList.Count > 0 ? (Vector3)touchList[0].position : Vector3.zero;

        public static bool GetMouseButton(int button)
        {
            if (button != 0 || !simulateMouseWithTouches) return false;
            foreach (Touch t in touchList)
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) return true;
            return false;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key) || pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);
        // The wheel's turn of this frame; the other axes (a joystick's) stay at rest.
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? wheel : 0f;

        // ---- host feed (not Unity API) ----
        public static void TouchDown(int fingerId, Vector2 position)
        {
            int i = IndexOf(fingerId);
            var t = new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began, tapCount = 1 };
            if (i >= 0) touchList[i] = t; else touchList.Add(t);
        }

        // The finger moved to position since the last frame (phase Moved, its delta kept).
        public static void TouchMove(int fingerId, Vector2 position)
        {
            int i = IndexOf(fingerId);
            if (i < 0) return;
            Touch t = touchList[i];
            t.deltaPosition = position - t.position;
            t.position = position;
            if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved;
            touchList[i] = t;
        }

        public static void Wheel(float amount) => wheel = amount;

        public static void TouchUp(int fingerId, bool canceled = false)
        {
            int i = IndexOf(fingerId);
            if (i < 0) return;
            Touch t = touchList[i];
            t.phase = canceled ? TouchPhase.Canceled : TouchPhase.Ended;
            touchList[i] = t;
        }

        public static void KeyDown(KeyCode key) { pressed.Add(key); held.Add(key); }
        public static void KeyUp(KeyCode key) { if (held.Remove(key) | pressed.Remove(key)) released.Add(key); }

        // The keys pressed in this frame (the GUI's key down events).
        internal static IEnumerable<KeyCode> KeysDown => pressed;

        internal static void EndFrame()
        {
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++)
            {
                Touch t = touchList[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                touchList[i] = t;
            }
            pressed.Clear();
            released.Clear();
            inputString = "";
            wheel = 0f;
        }

        internal static void Reset()
        {
            touchList.Clear(); held.Clear(); pressed.Clear(); released.Clear();
            inputString = "";
            wheel = 0f;
        }

        static int IndexOf(int fingerId) => touchList.FindIndex(t => t.fingerId == fingerId);
    }
}
