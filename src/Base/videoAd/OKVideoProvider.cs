/*
 * Bridges ad events into the provider through a named, persistent GameObject. The receiver's
 * handlers take no arguments and are marked as used implicitly, since nothing in C# calls them;
 * each one raises onComplete or onVideoAvailable with true or false. OKVideoProvider is available
 * only in a WebGL player whose initial data names the "ok" provider. It records the latest
 * availability event in _adAvailable and passes completion results to the callback stored by
 * ShowAd.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Base.videoAd
{
  public class OKVideoProviderGameObjectReceiver : MonoBehaviour
  {
    public const string GAMEOBJECT_NAME = "OKVideoGOReceiver";

    public event Action<bool> onComplete;
    public event Action<bool> onVideoAvailable;

    [UsedImplicitly]
    void OnVideoAvailable()
    {
      onVideoAvailable.Fire(true);
    }
    
    [UsedImplicitly]
    void OnVideoNoAvailable()
    {
      onVideoAvailable.Fire(false);
    }

    [UsedImplicitly]
    void OnComplete()
    {
      onComplete.Fire(true);
    }

    [UsedImplicitly]
    void OnSkipOrFail()
    {
      onComplete.Fire(false);
    }
  }

  public class OKVideoProvider : VideoAdProvider
  {
    public override string providerId { get { return "okVideo"; } }
    public override bool isAvailable
    {
      get
      {
        if (Application.platform == RuntimePlatform.WebGLPlayer
          && WebGLPlugin.initialData.providerId == "ok")
          return true;
        return false;
      }
    }


    /// <summary>
    /// Static, so every provider instance shares one receiver.
    /// </summary>
    static OKVideoProviderGameObjectReceiver _receiver;
    Action<bool> _onComplete;
    bool _adAvailable;

    public override void Initialize()
    {
      base.Initialize();
    }

    void InitReceiver()
    {
      // The literal matches GAMEOBJECT_NAME; an existing receiver object is reused before a new
      // one is created.
      GameObject listener = GameObject.Find("OKVideoGOReceiver");
      if (listener != null)
      {
        _receiver = listener.GetComponent<OKVideoProviderGameObjectReceiver>();
      }
      if (_receiver == null)
      {
        listener = new GameObject("OKVideoGOReceiver");
        // Kept across scene loads so that the event subscriptions below survive.
        UnityEngine.Object.DontDestroyOnLoad(listener);
        _receiver = listener.AddComponent<OKVideoProviderGameObjectReceiver>();
      }

      _receiver.onComplete += OnComplete;
      _receiver.onVideoAvailable += OnAdsAvailable;
    }

    public override bool IsAdAvailable()
    {
      return _adAvailable;
    }

    public override void ShowAd(Action<bool> onComplete)
    {
      Trace("start watch");
      _onComplete = onComplete;
    }


    void OnComplete(bool ok)
    {
      Trace("OnComplete:" + ok);
      _onComplete.Fire(ok);
    }

    void OnAdsAvailable(bool status)
    {
      Trace("status changed:" + status);
      _adAvailable = status;
    }

  }

}
