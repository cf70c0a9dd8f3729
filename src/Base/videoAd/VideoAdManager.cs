/*
 * Keeps the rewarded-video ad providers named in a server-sent list and, when asked to show an ad,
 * picks the first one that reports an ad ready. AdProvidersFromJson clears the active list, then
 * calls AddProvider for each known id. AddProvider creates and initialises each provider type once
 * and keeps it in allProviders, so a later rebuild reuses that instance instead of creating
 * another. IsVideoAvailable and ShowAd both scan activeProviders in the order they were added, so
 * the order of the server list sets priority. VideoAdProvider is the base class; its defaults
 * report no ad and answer a show request with false.
 */
namespace Base.videoAd {
    using System;
    using System.Collections.Generic;
    using ALNOMEX;
    using JetBrains.Annotations;
    using UnityEngine;

    public class VideoAdManager : ScriptableObject
    {
        /// <summary>
        /// These ids are the strings matched in AdProvidersFromJson, and each provider returns one
        /// of them as its providerId.
        /// </summary>
        public const string UNITY_ADS_ID = "unityAds";
        public const string VUNGLE_ID = "vungle";
        public const string ADCOLONY_ID = "adColony";
        public const string OK_ID = "okVideo";

        /// <summary>
        /// ReportProblem sends the integer value of a member, so reordering the members changes the
        /// reported codes (None=0, IncorrectServerAnswer=1, and so on).
        /// </summary>
        public enum VideoAdProblemType
        {
            None,
            IncorrectServerAnswer,
            TwoLongTryAfter,
            ServerCallbackError
        }

        /// <summary>
        /// Set to the first provider added, updated by IsVideoAvailable and ShowAd, and reset to
        /// null by ClearProviders.
        /// </summary>
        private iVideoAdProvider _currentProvider;
        /// <summary>
        /// Providers in use for the current server configuration, in the order they were added;
        /// this order is the priority order.
        /// </summary>
        private List<iVideoAdProvider> activeProviders = new List<iVideoAdProvider>();
        /// <summary>
        /// Every provider ever created and initialised; it is never cleared, so ClearProviders
        /// keeps the instances and AddProvider can reactivate them.
        /// </summary>
        private List<iVideoAdProvider> allProviders = new List<iVideoAdProvider>();
        private bool _initialised;

        /// <summary>
        /// Depends only on the platform, not on which providers are loaded: true on Android and
        /// iPhone, true on WebGL only when the web plugin's initial data names provider "ok", false
        /// elsewhere.
        /// </summary>
        public static bool isVideoAdAvailable
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android) {
                    return true;
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer ||
                    Application.platform == RuntimePlatform.IPhonePlayer) {
                    return true;
                }
                if (Application.platform == RuntimePlatform.WebGLPlayer ||
                    Application.platform == RuntimePlatform.WebGLPlayer) {
                    if (WebGLPlugin.initialData.providerId == "ok") {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of T is not found; returns null when no
        /// active provider has that type.
        /// </summary>
        public T GetProvider<T>() where T : VideoAdProvider
        {
            var res = activeProviders.Find(item => item.GetType() == typeof (T));
            return res as T;
        }

        /// <summary>
        /// Skips a type that is already active, reactivates an earlier instance if one exists, and
        /// otherwise creates a new instance and keeps it only if isAvailable is true.
        /// </summary>
        public void AddProvider<T>() where T : VideoAdProvider
        {
            //default initialization:
            if (activeProviders.Find(item => item.GetType() == typeof (T)) != null) {
                Log.Error("Video Ad Provider: " + typeof (T) + " already exist.");
                return;
            }

            // A reactivated instance is not initialised again.
            var res = allProviders.Find(item => item.GetType() == typeof (T));
            if (res != null) {
                Log.Error("Video Ad Provider: " + typeof (T) + " added early, use old.");
                activeProviders.Add(res);
                if (_currentProvider == null) {
                    _currentProvider = res;
                }
                return;
            }

            var newProvider = CreateInstance<T>();
            // An unavailable provider is dropped before Initialize and is not stored in
            // allProviders, so the next rebuild creates and checks a fresh instance.
            if (!newProvider.isAvailable) {
                Trace("provider:" + newProvider.providerId + " is not available for this configuration");
                return;
            }

            newProvider.Initialize();
            allProviders.Add(newProvider);
            activeProviders.Add(newProvider);

            Trace("provider:" + newProvider.providerId + " ADDED");
            if (_currentProvider == null) {
                _currentProvider = newProvider;
            }
        }

        public void ClearProviders()
        {
            activeProviders.Clear();
            _currentProvider = null;
        }

        /// <summary>
        /// Only sets the flag; a second call traces and returns.
        /// </summary>
        public void Init()
        {
            if (_initialised) {
                Trace("already initialised");
                return;
            }
            Trace("init");
            _initialised = true;
        }

        /// <summary>
        /// Initialises in video ad manager from server's data.
        /// fields of current server's data response:
        /// "adProviders": ["ixvevik", "unityAds"],
        /// each value corresponds to constant and function AddProvider<T> is being called
        /// </summary>
        /// <param name="providersJson"></param>
        public void AdProvidersFromJson(JsonArray providersJson)
        {
            // The list is rebuilt from scratch; an empty array leaves no active providers, so
            // IsVideoAvailable returns false and ShowAd reports false at once.
            ClearProviders();
            if (providersJson.Count <= 0) {
                return;
            }

            // For ["unityAds","vungle"], UnityAds is added first and becomes current, and Vungle
            // is added second; a repeated id takes the "already exist" path and is ignored.
            for (int i = 0; i < providersJson.Count; i++) {
                Trace("add provider=" + providersJson[i]);
                // The element's ToString text is compared with the ids; unknown ids are only
                // traced.
                var providerId = providersJson[i].ToString();
                switch (providerId)
                {
                    case "ixvevik":
                        AddProvider<CGAdProvider>();
                        break;
                    case UNITY_ADS_ID:
                        AddProvider<UnityAdsProvider>();
                        break;
                    case VUNGLE_ID:
                        AddProvider<VungleProvider>();
                        break;
                    case ADCOLONY_ID:
                        AddProvider<AdColonyProvider>();
                        break;
                    case OK_ID:
                        AddProvider<OKVideoProvider>();
                        break;
                    default:
                        Trace("unknown provider:" + providerId);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns on the first ready provider and makes it current as a side effect; when none is
        /// ready, _currentProvider is left unchanged.
        /// </summary>
        public bool IsVideoAvailable()
        {
            for (int i = 0; i < activeProviders.Count; i++) {
                if (activeProviders[i].IsAdAvailable()) {
                    _currentProvider = activeProviders[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks every active provider to load, whether or not it already has an ad.
        /// </summary>
        public void FetchAd()
        {
            foreach (var provider in activeProviders) {
                provider.FetchAd();
            }
        }

        /// <summary>
        /// Scans the list again instead of trusting _currentProvider; when nothing is ready, Find
        /// leaves _currentProvider null and onVideoEnd(false) is called synchronously.
        /// </summary>
        public void ShowAd([NotNull] Action<bool> onVideoEnd)
        {
            _currentProvider = activeProviders.Find(p => p.IsAdAvailable());
            if (_currentProvider != null) {
                _currentProvider.ShowAd(onVideoEnd);
            } else {
                onVideoEnd(false);
            }
        }

        /// <summary>
        /// The step name is the numeric code, e.g. TwoLongTryAfter is sent as "2".
        /// </summary>
        public static void ReportProblem(VideoAdProblemType problem, string data)
        {
            Analytics.ProcessStep("VideoAdManager", ((int)problem).ToString(), data);
        }

        public static void Trace(string message, bool stack = false)
        {
            // With stack set, the current call stack is appended after a colon.
            string messageNew = "videoAdManager:" + message + (stack ? ":" + Environment.StackTrace : string.Empty);
            Log.Trace(messageNew);
        }
    }

    /// <summary>
    /// Subclasses must supply providerId and isAvailable; the other members have defaults that
    /// never offer an ad.
    /// </summary>
    public abstract class VideoAdProvider : ScriptableObject, iVideoAdProvider
    {
        public abstract string providerId { get; }
        public abstract bool isAvailable { get; }

        public virtual void Initialize()
        {
            //nothing to initialise by default
        }

        /// <summary>
        /// The default reports no ad, so a provider without an override is never chosen by the
        /// manager.
        /// </summary>
        public virtual bool IsAdAvailable()
        {
            return false;
        }

        public virtual void FetchAd()
        {
            // do nothing
        }

        /// <summary>
        /// The default answers a show request with false and plays nothing.
        /// </summary>
        public virtual void ShowAd([NotNull] Action<bool> onComplete)
        {
            onComplete.Fire(false);
        }

        public void Trace(string message, bool stack = false)
        {
            // Combined with the manager's prefix, a message reads e.g. "videoAdManager:vungle:
            // initialize".
            string messageNew = providerId + ": " + message;
            VideoAdManager.Trace(messageNew, stack);
        }
    }
}
