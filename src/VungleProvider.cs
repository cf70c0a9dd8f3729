#if ((UNITY_IOS || UNITY_ANDROID) && !UNITY_EDITOR && !UNITY_WEBPLAYER) || VUNGLE
using System;
using UnityEngine;

public class VungleProvider : VideoAdProvider
{
    #region Fields
    private Action<bool> mOnComplete;
    #endregion


    #region Properties

    public override bool isAvailable { get { return true; } }

    #endregion

    #region Initialization

    public override string providerId
    {
        get { return VideoAdManager.VUNGLE_ID; }
    }

    public override void Initialize()
    {
        base.Initialize();

        #if UNITY_IOS || UNITY_ANDROID
        Vungle.init("VUNGLE_ANDROID_APP_ID","VUNGLE_IOS_APP_ID", string.Empty);
        Vungle.onAdFinishedEvent += AdFinished;

        #endif
        Trace("initialize");
    }

    #endregion

    #region Enlarge

    public override void ShowAd(Action<bool> onComplete)
    {
        mOnComplete = onComplete;
        if (IsAdAvailable())
        {
            Vungle.playAd(false, string.Empty, 6);
            Trace("video is starting to play.");
        }
    }

    public override bool IsAdAvailable()
    {
        Trace("video avail:" + (Vungle.isAdvertAvailable()));
        return Vungle.isAdvertAvailable();
    }

    private void AdFinished(AdFinishedEventArgs obj)
    {
        Trace("finished: timeWatched=" + obj.TimeWatched + " totalDuration=" + obj.TotalDuration + " completed=" + obj.IsCompletedView);
        mOnComplete.Fire(obj.IsCompletedView);
    }


    #endregion
}
#endif
