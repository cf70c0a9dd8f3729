// Stand-in for the Unity engine: Screen and SleepTimeout — a fixed landscape phone screen.
namespace UnityEngine
{
    public static class Screen
    {
        // Settable so that tests can try other phones; Unity's own are read-only.
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 320;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
