// Stand-in for the WatchKit plugin (Standard Assets): the native watch bridges (WatchKit.Native and the
// Android Wear bridge). No watch is paired, so a message sent to one reaches nothing.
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
        public void SendMessage(string eventName, string data) { }
    }
}
