// Stand-in for the Vungle SDK: once initialised an ad is always ready; playing it ends on the next
// frame as a completed view, reported through onAdFinishedEvent with the game time it took.
using System;
using SdkSupport;
using UnityEngine;

public static class Vungle
{
    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

    static bool initialised;

    public static void init(string appId) => initialised = !string.IsNullOrEmpty(appId);

    // The game runs on Android, so the Android app id is the one that counts.
    public static void init(string androidAppId, string iosAppId, string windowsAppId) => init(androidAppId);

    public static bool isAdvertAvailable() => initialised;

    // Before init no ad is ready: it ends on the next frame as not completed.
    public static void playAd(bool incentivized, string user, int orientation)
    {
        if (!isAdvertAvailable())
        {
            SdkCallbacks.Later(() => onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = false }));
            return;
        }
        float started = Time.time;
        SdkCallbacks.Later(() =>
        {
            double watched = Time.time - started;
            onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = true, TimeWatched = watched, TotalDuration = watched });
        });
    }
}

public class AdFinishedEventArgs
{
    public bool IsCompletedView { get; set; }
    public double TimeWatched { get; set; }
    public double TotalDuration { get; set; }
}
