// Stand-in for the WatchKit plugin (Standard Assets): the native watch bridges (WatchKit.Native and the
// Android Wear bridge). No watch is paired: the iOS bridge's messages reach nothing; the Android Wear bridge keeps
// the last message of each event in the data folder (watch-EVENT.json), as the paired watch would hold it.
using WatchKit.Native;

namespace WatchKit.Native
{
    public interface INativeWatchInterface
    {
        void SendMessage(string eventName, string data);
    }

    // The iOS bridge: one instance, made once the shared app group is set.
    public sealed class WatchKitBridge : INativeWatchInterface
    {
        public static bool isInitialized { get { return instance != null; } }
        public static WatchKitBridge instance { get; private set; }

        public static void InitialiseWithGroup(string group)
        {
            if (instance == null) instance = new WatchKitBridge();
        }

        public void SendMessage(string eventName, string data) { }
    }
}

namespace Assets.Standard_Assets.Scripts.WatchKit
{
    public class AndroidWearKitBridge : INativeWatchInterface
    {
        public void SendMessage(string eventName, string data) =>
            System.IO.File.WriteAllText(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "watch-" + eventName + ".json"), data);
    }
}
