// Stand-in for the Unity engine: Application. The player runs as an Android phone build; its data
// folder comes from the environment variable GAME_DATA_PATH (default ~/.local/share/city-game).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        // As the engine does: a message logged while a handler of this event runs (on that thread) is written to the log
        // but not handed to the handlers again, so a handler that logs does not call itself.
        [ThreadStatic] static bool inHandler;
        internal static void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            if (inHandler) return;
            inHandler = true;
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            finally { inHandler = false; }
        }

        static string dataFolder;
        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null)
                {
                    string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "city-game");
                    Directory.CreateDirectory(path);
                    dataFolder = path;
                }
                return dataFolder;
            }
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string unityVersion => "2017.4.0f1";
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void ExternalCall(string functionName, params object[] args) { }

        public static void Quit()
        {
            PlayerPrefs.Save();
            EngineLoop.Quit();
        }
    }
}
