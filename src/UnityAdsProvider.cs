/*
 * Adapts Unity Ads to the VideoAdProvider interface: initialization and fetching are left to the
 * SDK, so availability is polled with Advertisement.IsReady, and ShowAd stores the caller's
 * callback and reports to it whether the video played to the end.
 */
using System;
using UnityEngine.Advertisements;

public class UnityAdsProvider : VideoAdProvider
{
    private Action<bool> mOnComplete;

    public override bool isAvailable
    {
        // should be initialized automatically
        get { return true; }
    }

    public override string providerId
    {
        // string from UnityAds project
        get { return VideoAdManager.UNITY_ADS_ID; }
    }

    public override void Initialize()
    {
        base.Initialize();
        Trace("try initialize, but dis is automatic for this provider");
    }

    public override void ShowAd(Action<bool> onComplete)
    {
        // Stored before the readiness check; if no ad is ready, nothing is shown and the callback
        // is not invoked.
        mOnComplete = onComplete;

        if(Advertisement.IsReady())
        {
            var showOptions = new ShowOptions();
            showOptions.resultCallback = OnVideoFinished;
            showOptions.gamerSid = GameInfo.UserId;
            
            Advertisement.Show(null, showOptions);
            Trace("video is starting to play.");
        }
    }

    public override bool IsAdAvailable()
    {
        bool res = Advertisement.IsReady();
        Trace("video avail:" + res);

        return res;
    }

    public override void FetchAd()
    {
        base.FetchAd();
        Trace("try fetch, but it is automatic for this provider");
    }

    void OnVideoFinished(ShowResult res)
    {
        Trace("video finished.:" + res);

        // Skipped or failed views report false.
        var wasFinished = res == ShowResult.Finished;
        if(mOnComplete != null) mOnComplete.Fire(wasFinished);
    }
}
