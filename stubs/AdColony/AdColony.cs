// Stand-in for the AdColony SDK, its older static API (the one the root AdColonyProvider calls): a
// configured zone always has a video ready; showing it starts on the next frame and ends as watched on
// the frame after.
using System;
using System.Collections.Generic;
using SdkSupport;

public static class AdColony
{
    public static Action OnVideoStarted;
    public static Action<bool> OnVideoFinished;

    static readonly HashSet<string> zones = new HashSet<string>();

    public static void Configure(string appVersion, string appId, string[] zoneIds)
    {
        zones.Clear();
        if (!string.IsNullOrEmpty(appId) && zoneIds != null) zones.UnionWith(zoneIds);
    }

    public static bool IsVideoAvailable(string zoneId) => zoneId != null && zones.Contains(zoneId);

    // A zone that is not configured has no video: it ends on the next frame as not watched.
    public static void ShowVideoAd(string zoneId)
    {
        if (!IsVideoAvailable(zoneId)) { SdkCallbacks.Later(() => OnVideoFinished?.Invoke(false)); return; }
        SdkCallbacks.Later(() =>
        {
            OnVideoStarted?.Invoke();
            SdkCallbacks.Later(() => OnVideoFinished?.Invoke(true));
        });
    }
}
