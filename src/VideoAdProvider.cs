/*
 * Base for the video ad providers that VideoAdManager creates and queries: subclasses supply an id
 * and availability, and by default a provider has no ad, fetches nothing and ends ShowAd at once
 * with false. Trace prefixes messages with providerId and passes them to VideoAdManager.Trace.
 */
using System;
using UnityEngine;

public abstract class VideoAdProvider : ScriptableObject, IVideoAdProvider
{

    #region Fields

    #endregion

    #region Properties
    
    public abstract string providerId { get; }
    public abstract bool isAvailable { get; }

    #endregion

    #region Intialization

    #endregion


    #region Enlarge

    public virtual void Initialize() { }

    public virtual bool IsAdAvailable() { return false; }
    public virtual void FetchAd() { }
    public virtual void ShowAd(Action<bool> onComplete) { onComplete.Fire(false); }


    #endregion

    #region Auxiliary

    public void Trace(string message, bool stack = false)
    {
        var messageFormat = "{0}: {1}";
        message = string.Format(messageFormat, providerId, message);
        VideoAdManager.Trace(message, stack);
    }

    #endregion

}
