// Stand-in for the Unity engine: SystemInfo (a fixed Android phone), Handheld, TouchScreenKeyboard, Social, UnityException.
using System;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }
    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    // Values of a mid-range Android phone; fixed.
    public static class SystemInfo
    {
        public static string operatingSystem { get; } = "Android OS 8.0.0 / API-26";
        public static string deviceModel { get; } = "StandIn Phone";
        public static string deviceName { get; } = "<unknown>";
        public static DeviceType deviceType { get; } = DeviceType.Handheld;
        public static string deviceUniqueIdentifier { get; } = "0123456789abcdef0123456789abcdef";
        public static string graphicsDeviceName { get; } = "Adreno (TM) 506";
        public static string graphicsDeviceVendor { get; } = "Qualcomm";
        public static string graphicsDeviceVersion { get; } = "OpenGL ES 3.2";
        public static int graphicsDeviceID { get; }
        public static int graphicsDeviceVendorID { get; }
        public static int graphicsMemorySize { get; } = 512;
        public static int graphicsShaderLevel { get; } = 45;
        public static int maxTextureSize { get; } = 16384;
        public static NPOTSupport npotSupport { get; } = NPOTSupport.Full;
        public static int processorCount { get; } = 8;
        public static int processorFrequency { get; } = 2000;
        public static string processorType { get; } = "ARMv7 VFPv3 NEON";
        public static int systemMemorySize { get; } = 3072;
        public static int supportedRenderTargetCount { get; } = 4;
        public static bool supports3DTextures { get; } = true;
        public static bool supportsAccelerometer { get; } = true;
        public static bool supportsComputeShaders { get; } = true;
        public static bool supportsGyroscope { get; } = true;
        public static bool supportsImageEffects { get; } = true;
        public static bool supportsInstancing { get; } = true;
        public static bool supportsLocationService { get; } = true;
        public static bool supportsRenderToCubemap { get; } = true;
        public static bool supportsShadows { get; } = true;
        public static bool supportsSparseTextures { get; }
        public static bool SupportsTextureFormat(TextureFormat format) => true;
    }

    public static class Handheld
    {
        // No video is shown; the call returns at once, as when the movie ends.
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) => true;
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) => true;
    }

    // Nothing appears on screen: the keyboard keeps its text and stays open until the host types into it (Type), as the
    // player does on the device's keyboard before pressing its done key.
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard open;

        public string text { get; set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return open = new TouchScreenKeyboard { text = text ?? "" };
        }

        // The player's typing: the open keyboard's text becomes this, and it closes as done. False when none is open.
        public static bool Type(string typed)
        {
            if (open == null) return false;
            open.text = typed;
            open.done = true;
            open = null;
            return true;
        }
    }

    public static class Social
    {
        // No Game Center / Play Games here: the report fails.
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
