// Stand-in for the Unity engine: Time, advanced by EngineLoop.Frame by a fixed frame time (also for
// the "real" clock), so runs are repeatable.
namespace UnityEngine
{
    /// <summary>
    /// Advance moves the clocks one frame, scaling only game time by timeScale; unlike Unity, this
    /// stub does not cap deltaTime at maximumDeltaTime.
    /// </summary>
    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_LevelStart;

        public static float time => (float)s_Time;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime => (float)s_Unscaled;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelStart);
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            deltaTime = frameTime * timeScale;
            s_Unscaled += frameTime;
            s_Time += deltaTime;
        }

        internal static void LevelLoaded() => s_LevelStart = s_Time;

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_LevelStart = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
