// Stand-in for the Unity engine: the Android Java bridge (AndroidJavaObject/Class, AndroidJNIHelper, AndroidJavaRunnable) —
// no Java runs; calls return default values (an empty string, or a placeholder object where an AndroidJavaObject is wanted),
// except where the game's own Java side answers for the device (Device below).
using System;
using System.IO;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public string className { get; }

        T Answer<T>(string member, object[] args)
        {
            object device = Device(member, args);
            if (device is T answer) return answer;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
            if (typeof(T) == typeof(string)) return (T)(object)""; // an unset Java string field reads as empty here
            return default(T);
        }

        // The game's own Java side, as the device answers it: the gallery is the folder "Gallery" of the data folder
        // (a picture saved there stays there), and the link the app was launched with is the setting GAME_LAUNCH_LINK.
        static object Device(string member, object[] args)
        {
            switch (member)
            {
                case "GetPathToGallery":
                    string gallery = Path.Combine(Application.persistentDataPath, "Gallery");
                    Directory.CreateDirectory(gallery);
                    return Path.Combine(gallery, (string)args[0]);
                case "GetLaunchedDeepLink":
                    return (int)args[0] == 0 ? Environment.GetEnvironmentVariable("GAME_LAUNCH_LINK") ?? "" : "";
            }
            return null;
        }

        public void Call(string methodName, params object[] args) => Answer<object>(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Answer<object>(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        public T Get<T>(string fieldName) => Answer<T>(fieldName, null);
        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName, null);
        public void Set<T>(string fieldName, T val) => Answer<object>(fieldName, new object[] { val });
        public void SetStatic<T>(string fieldName, T val) => Answer<object>(fieldName, new object[] { val });
        public IntPtr GetRawObject() => IntPtr.Zero;
        public void Dispose() { }
    }

    // The Java side's messages to the game (UnitySendMessage), delivered on a frame to the scene object of that name once
    // there is one. The device's push service registers the app as it starts: its registration id (the device's) goes to
    // the game's "CloudMessaging" object.
    static class NativeMessages
    {
        static readonly System.Collections.Generic.List<(string target, string method, string text)> pending =
            new System.Collections.Generic.List<(string, string, string)> { ("CloudMessaging", "RegisterDevice", "push-" + SystemInfo.deviceUniqueIdentifier) };

        internal static void Deliver()
        {
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                GameObject target = GameObject.Find(pending[i].target);
                if (target == null) continue;
                target.SendMessage(pending[i].method, pending[i].text);
                pending.RemoveAt(i);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class AndroidJNIHelper
    {
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array) =>
            typeof(ArrayType).IsArray ? (ArrayType)(object)Array.CreateInstance(typeof(ArrayType).GetElementType(), 0) : default(ArrayType);
    }
}
