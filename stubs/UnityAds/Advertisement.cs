// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad is always ready; showing one ends on the
// next frame with ShowResult.Finished through the options' result callback.
using System;
using SdkSupport;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady() => true;

        public static void Show(string placementId, ShowOptions options)
        {
            var callback = options == null ? null : options.resultCallback;
            SdkCallbacks.Later(() => callback?.Invoke(ShowResult.Finished));
        }
    }
}
