/*
 * Shows Unity Ads videos on Android and iOS. Initialize passes the game id to the SDK with test
 * mode off, and readiness and fetching are left to the SDK. ShowAd stores the callback and, only
 * when an ad is ready, plays the default placement tagged with the player's user id.
 * OnVideoFinished counts only ShowResult.Finished as success, so skipped or failed views report
 * false.
 */
using System;
using Base.GameInfoNS;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Base.videoAd
{
  public class UnityAdsProvider : VideoAdProvider
  {
    const string APP_ID = "YOUR_UNITY_ADS_GAME_ID";
    Action<bool> _onComplete;

    public UnityAdsProvider()
    {
    }

    public override bool isAvailable { get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; } }
    public override string providerId { get { return "unityAds"; } }

    public override void Initialize()
    {
      base.Initialize();
      Advertisement.Initialize(APP_ID, false);
      Trace("try initialize, but dis is automatic for this provider");
    }

    public override void ShowAd(Action<bool> onComplete)
    {
      _onComplete = onComplete;
      if (Advertisement.IsReady())
      {
        ShowOptions options = new ShowOptions {
          resultCallback = OnVideoFinished
        };
        options.gamerSid = GameInfo.UserId;
        // A null placement id selects the SDK's default placement.
        Advertisement.Show(null, options);
        Trace("video is starting to play.");
      }
    }

    public override bool IsAdAvailable()
    {
      bool result = Advertisement.IsReady();
      Trace("video avail:" + result);
      return result;
    }

    public override void FetchAd()
    {
      base.FetchAd();
      Trace("try fetch, but it is automatic for this provider");
    }

    void OnVideoFinished(ShowResult res)
    {
      Trace("video finished.:" + res);
      bool success = res == ShowResult.Finished;
      if (_onComplete != null)
      {
        _onComplete.Fire(success);
      }
    }

  }
}
