using System;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

public class VideoAdManager : ScriptableObject
{

    #region Constants

    public const string UNITY_ADS_ID = "unityAds";
    public const string VUNGLE_ID = "vungle";
    public const string ADCOLONY_ID = "adColony";

    #endregion

    #region Fields

    private List<IVideoAdProvider> activeProviders = new List<IVideoAdProvider>();
    private List<IVideoAdProvider> allProviders = new List<IVideoAdProvider>();

    private IVideoAdProvider mCurrentProvider;

    #endregion

    #region Properties

    private bool initialised;

    public enum VideoAdProblemType{
        None,
        IncorrectServerAnswer,
        TwoLongTryAfter,
        ServerCallbackError
    }

    #endregion

    #region Enlarge

    public T GetProvider<T>() where T : VideoAdProvider
    {
        return activeProviders.Find((IVideoAdProvider item) => item.GetType() == typeof(T)) as T;
    }

    public void AddProvider<T>() where T : VideoAdProvider
    {
        var existProvider = activeProviders.Find((IVideoAdProvider item) => item.GetType() == typeof(T));
        if (existProvider != null)
        {
            Log.Error("Video Ad Provider: " + typeof(T) + " already exist.");
            return;
        }
        var provider = allProviders.Find((IVideoAdProvider item) => item.GetType() == typeof(T));
        if (provider != null)
        {
            Log.Error("Video Ad Provider: " + typeof(T) + " added early, use old.");
            activeProviders.Add(provider);
            if (mCurrentProvider == null)
                mCurrentProvider = provider;

            return;
        }

        var newProvider = CreateInstance<T>();
        if (!newProvider.isAvailable)
        {
            Trace("provider:" + newProvider.providerId + " is not available for this configuration");
            return;
        }
        newProvider.Initialize();

        allProviders.Add(newProvider);
        activeProviders.Add(newProvider);
        Trace("provider:" + newProvider.providerId + " ADDED");
        if (mCurrentProvider == null)
            mCurrentProvider = newProvider;

    }

    public void ClearProviders()
    {
        activeProviders.Clear();
        mCurrentProvider = null;
    }

    public void Init()
    {
        if(initialised)
        {
            Trace("already initialised");
            return;
        }
        Trace("init");
        initialised = true;
    }

    public void AdProvidersFromJson(ALNOMEX.JsonArray providersJson)
    {
        ClearProviders();
            if(providersJson.Count > 0)
            {
            for(int i = 0; i < providersJson.Count;i++)
            {
                Trace("add provider=" + providersJson[i]);
                string providerId = providersJson[i].ToString();
                switch(providerId)
                {
                    case "ixvevik":
                        AddProvider<CGAdProvider>();
                        break;
#if UNITY_ADS || (UNITY_ANDROID && !CG_BUILD_GALAXY)
                    case UNITY_ADS_ID:
                        Trace("ignore provider " + providerId + " in editor (or disabled)");
                        break;
#endif
#if VUNGLE || ((UNITY_IOS || UNITY_ANDROID) && !UNITY_EDITOR && !UNITY_WEBPLAYER)
                    case VUNGLE_ID:
                        AddProvider<VungleProvider>();
                        break;
#endif
                    case ADCOLONY_ID:
                        AddProvider<AdColonyProvider>();
                        break;
                    default:
                        Trace("unknown provider:" + providerId);
                        break;
                }


            }
        }
    }

    public bool IsVideoAvailable()
    {
        for (int i = 0; i < activeProviders.Count; i++)
        {
            if (activeProviders[i].IsAdAvailable())
            {
                mCurrentProvider = activeProviders[i];
                return true;
            }
        }
        return false;
    }

    public void FetchAd()
    {
        foreach (var AdProvider in activeProviders)
            AdProvider.FetchAd();
    }

    public void ShowAd(Action<bool> onVideoEnd)
    {
        mCurrentProvider = activeProviders.Find((p) => p.IsAdAvailable());
        if(mCurrentProvider != null)
            mCurrentProvider.ShowAd(onVideoEnd);
        else
            onVideoEnd.Invoke(false);
    }



    public static void ReportProblem(VideoAdProblemType problem,string data)
    {
        Analytics.ProcessStep(typeof(VideoAdManager).Name,((int)problem).ToString(), data);
    }

    public static void Trace(string message, bool stack = false)
    {
        var messageFormat = "videoAdManager:{0}{1}";
        string stackTrace = stack ? ":" + System.Environment.StackTrace : string.Empty;
        message = string.Format(messageFormat, message, stackTrace);
        Log.Trace(message);
    }

    #endregion

}
