/*
 * Serves rewarded interstitials through the AdColony SDK on Android and iOS. Initialize hooks the
 * configuration event before calling Configure. Once configuration completes, the handler
 * subscribes to the reward, request, expiry and failure events and asks for the first ad. _ad
 * holds the loaded ad and is cleared whenever a new one is requested, so availability means a
 * loaded ad is in hand. ShowAd keeps the caller's callback until the reward event reports the
 * outcome.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AdColony;

namespace Base.videoAd
{
  public class AdColonyProvider : VideoAdProvider
  {
    const string APP_ID = "YOUR_ADCOLONY_APP_ID";
    readonly List<string> _zoneIds = new List<string> {"YOUR_ADCOLONY_ZONE_ID"};
    InterstitialAd _ad;
    Action<bool> _onComplete;
    
    public override bool isAvailable { get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; } }
    public override string providerId { get { return "adColony"; } }
    public AdColonyProvider() { }

    public override void Initialize()
    {
      base.Initialize();
      Ads.OnConfigurationCompleted += OnConfigurationCompleted;
      Ads.Configure(APP_ID, null, _zoneIds.ToArray());
      Trace("initialized");
    }

    void OnConfigurationCompleted(List<Zone> zonesList)
    {
      Trace("configuration complete");
      foreach (var zone in zonesList)
      {
        Trace(zone.toJsonString());
      }

      Ads.OnRewardGranted += OnVideoFinished;
      // A requested ad arrives here; when it expires, it is dropped and a replacement is
      // requested.
      Ads.OnRequestInterstitial += ad => _ad = ad;
      Ads.OnExpiring += x =>
      {
        Trace("expired");
        RequestInterestial();
      };
      Ads.OnRequestInterstitialFailed += () =>
      {
        Trace("request failed");
      };
      RequestInterestial();
    }

    public override void ShowAd(Action<bool> onComplete)
    {
      Trace("try show");
      if (_ad != null)
      {
        _onComplete = onComplete;
        Ads.ShowAd(_ad);
      }
      else
      {
        // Without a loaded ad, the caller is told false at once and a new request starts.
        Trace("no ad");
        onComplete.Fire(false);
        RequestInterestial();
      }
    }

    public override bool IsAdAvailable()
    {
      Trace("video avail:" + (_ad == null ? "False" : "True"), true);
      return _ad != null;
    }

    public override void FetchAd()
    {
      base.FetchAd();
      Trace("fetch");
    }

    void OnVideoFinished(string zoneId, bool success, string nameA, int amount)
    {
      Trace("video finished.:" + success);
      // The next ad is requested before the callback fires, so IsAdAvailable stays false until
      // that ad arrives.
      RequestInterestial();
      if (_onComplete != null)
      {
        _onComplete.Fire(success);
      }
    }

    void RequestInterestial()
    {
      _ad = null;
      Ads.RequestInterstitialAd(_zoneIds[0], null);
    }
  }
}
