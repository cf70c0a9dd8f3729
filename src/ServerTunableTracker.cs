/*
 * Sends tracking requests that the server configures, whenever game events happen. Each event
 * method starts CallURL with an event id. CallURL waits for the server data's "tracking" list and
 * keeps the entries whose "event" matches. It then fills their url and content templates from
 * GetParameters, pass after pass, until every request is complete or the retry limit is reached.
 * Each finished request goes to DoRequest, which waits for network reachability and then sends a
 * GET or a UTF-8 POST. Awake stores the component as the static instance that TrackStart uses.
 * AndroidInfo caches the advertising id and limit-ad-tracking flag that become template
 * parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class ServerTunableTracker : MonoBehaviour, ITracker
{
    /// <summary>
    /// Reads the Google advertising id info through the Android Java bridge. The first read of each
    /// property fetches the value and caches it in a static field, so later reads make no Java
    /// calls.
    /// </summary>
    private class AndroidInfo
    {
        static string mAdvertisingId;
        public static string advertisingId
        {
            get {
                // A failed lookup caches string.Empty, which is non-null, so the lookup is not
                // tried again.
                if (mAdvertisingId == null) {
                    mAdvertisingId = GetAdvertisingId();
                }
                return mAdvertisingId;
            }
        }

        static bool? mIsLimitAdTrackingEnabled;
        public static bool isLimitAdTrackingEnabled
        {
            get {
                if (mIsLimitAdTrackingEnabled == null) {
                    mIsLimitAdTrackingEnabled = GetIsLimitAdTrackingEnabled();
                }
                return (bool)mIsLimitAdTrackingEnabled;
            }
        }

        static string GetAdvertisingId()
        {
            try {
                AndroidJavaClass jcajPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jajCurrentActivity = jcajPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass jcajClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                AndroidJavaObject jajResult = jcajClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", jajCurrentActivity);

                return jajResult.Call<string>("getId").ToString();
            }
            catch (System.Exception e) {
                ALNOMEX.ExceptionLogger.Log(e, false);
            }
            // Reached only when one of the Java calls throws; the exception is logged and not
            // rethrown.
            return string.Empty;
        }

        static bool GetIsLimitAdTrackingEnabled()
        {
            try {
                AndroidJavaClass jcajPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jajCurrentActivity = jcajPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass jcajClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
                AndroidJavaObject jajResult = jcajClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", jajCurrentActivity);

                return jajResult.Call<bool>("isLimitAdTrackingEnabled");
            }
            catch (System.Exception e) {
                ALNOMEX.ExceptionLogger.Log(e, false);
            }
            // On failure the flag reports true, so LAT is sent as 1 whenever the real setting
            // could not be read.
            return true;
        }

        /// <summary>
        /// Logs device and advertising info. Because Awake calls this, both AndroidInfo caches are
        /// filled at startup.
        /// </summary>
        public static void Test()
        {
            ALNOMEX.Log.Trace("AndroidInfo::Test+");
            ALNOMEX.Log.Trace("OperatingSystem:     {0}", SystemInfo.operatingSystem);
            ALNOMEX.Log.Trace("UDID:                {0}", SystemInfo.deviceUniqueIdentifier);
            ALNOMEX.Log.Trace("IsLimitAdTracking:   {0}", isLimitAdTrackingEnabled);
            ALNOMEX.Log.Trace("AdvertisingId:       {0}", advertisingId);
            ALNOMEX.Log.Trace("AndroidInfo::Test-");
        }
    }

    static ServerTunableTracker instance;

    /// <summary>
    /// RECALL_DELAY is the wait in seconds for server data, between reachability checks and between
    /// template passes. MAX_TRY_TIMES bounds the passes in CallURL.
    /// </summary>
    const float RECALL_DELAY = 5.0f;
    const int MAX_TRY_TIMES = 10;

    /// <summary>
    /// Identity and comic events are accepted, but this tracker sends nothing for them.
    /// </summary>
    void ITracker.SetUserId(string userId)
    {
    }

    void ITracker.SetUserName (string userName)
    {
    }

    void ITracker.SetGoogleUserId(string googleUserId)
    {
    }

    void ITracker.SetFacebookUserId(string facebookUserId)
    {
    }

    void ITracker.FirstComixViewed()
    {
    }

    /// <summary>
    /// Does nothing if no ServerTunableTracker has run Awake yet.
    /// </summary>
    public static void TrackStart()
    {
        if (instance != null) {
            instance.TrackStarted();
        }
    }

    void TrackStarted()
    {
        ALNOMEX.Log.Trace("ServerTunableTracker.TrackStart");
        StartCoroutine(CallURL("start"));
    }

    void ITracker.LevelUp(int level)
    {
        ALNOMEX.Log.Trace("ServerTunableTracker.LevelUp level:{0}", level);
        StartCoroutine(CallURL("levelup"));
    }

    void ITracker.InAppPurchase(string name, int quantity, float revenue, string currency)
    {
        ALNOMEX.Log.Trace("ServerTunableTracker.InAppPurchase name:{0} quantity:{1} revenue:{2} currency:{3}", name, quantity, revenue, currency);

        // These become extra template parameters for the purchase event. GetParameters adds them
        // after the common ones.
        Dictionary<string, object> param = new Dictionary<string, object> {
            {"ITEM", name},
            {"REVENUE", revenue},
            {"QUANTITY", quantity},
            {"CURRENCY", currency},
        };
        StartCoroutine(CallURL("purchase", param));
    }

    void ITracker.PlayerReachMarker()
    {
        ALNOMEX.Log.Trace("ServerTunableTracker.PlayerReachMarker");
        StartCoroutine(CallURL("marker"));
    }

    void ITracker.TutorialComplete()
    {
        ALNOMEX.Log.Trace("ServerTunableTracker.TutorialComplete");
        StartCoroutine(CallURL("tutorialComplete"));
    }

    void Awake()
    {
        LogMonitor.Init();
        ALNOMEX.Log.Write("Log", "ServerTunableTracker::Awake");
        // A later Awake on another instance replaces this reference.
        instance = this;
        // Kept across scene loads so that coroutines started on this component keep running.
        DontDestroyOnLoad(gameObject);
        Tracker.Add(this, true);

        AndroidInfo.Test();
    }

    /// <summary>
    /// Coroutine that resolves and sends every tracking request configured for eventID.
    /// </summary>
    IEnumerator CallURL(string eventID, IDictionary<string, object> additionalParams = null)
    {
        ALNOMEX.Log.Write("Log", "ServerTunableTracker:: start call");
        IEnumerable data = null;
        // The callback may run later. The loop below polls the captured variable until a
        // "tracking" value that casts to IEnumerable has been stored.
        ServerData.GetData((sData) => {
            object o;
            if (sData.TryGetValue("tracking", out o)) {
                data = o as IEnumerable;
            }
        });
        while (data == null) {
            yield return new WaitForSeconds(RECALL_DELAY);
        }

        List<Dictionary<string, string>> requests = new List<Dictionary<string, string>>();
        // Entries for other events are ignored. mime and content default to empty strings; url has
        // no default.
        foreach (IDictionary<string, object> track in data) {
            if (track.GetStringValue("event") == eventID) {
                requests.Add(new Dictionary<string, string> {
                    {"url",     track.GetStringValue("url")}, 
                    {"mime",    track.GetStringValue("mime", string.Empty)}, 
                    {"content", track.GetStringValue("content", string.Empty)}, 
                });
            }
        }

        if (requests.Count == 0) {
            yield break;
        }

        // needURL and needContent mark the parts whose templates are still unfilled. An empty
        // content gets no needContent marker, so it needs no parameters.
        foreach (var request in requests) {
            request.Add("needURL",string.Empty);

            if (!request["content"].IsNullOrEmpty()) {
                request.Add("needContent",string.Empty);
            }
        }

        int tryTimes = 0;
        do {
            // Parameters are rebuilt on each pass, so a value that was missing earlier can satisfy
            // a template on a later pass.
            var param = GetParameters(additionalParams);

            foreach (var request in requests) {
                if (request.ContainsKey("needURL")) {
                    var urlTemplate = new StringTemplate(request["url"]);
                    // If the template cannot be filled from param, the marker stays and the same
                    // unchanged template is tried again on the next pass.
                    if (urlTemplate.IsValid(param)) {
                        request["url"] = urlTemplate.ToString(param);
                        request.Remove("needURL");
                    }
                }

                if (request.ContainsKey("needContent")) {
                    var contentTemplate = new StringTemplate(request["content"]);
                    if (contentTemplate.IsValid(param)) {
                        request["content"] = contentTemplate.ToString(param);
                        request.Remove("needContent");
                    }
                }
            }

            // Walking backwards keeps RemoveAt from shifting requests that have not been checked
            // yet. Each fully filled request is sent and then removed from the list.
            for (int i = requests.Count - 1 ; i >= 0 ; --i) {
                if (!requests[i].ContainsKey("needURL") && !requests[i].ContainsKey("needContent")) {
                    StartCoroutine(DoRequest(requests[i]));
                    requests.RemoveAt(i);
                }
            }

            yield return new WaitForSeconds(RECALL_DELAY);
            // tryTimes counts passes, and the loop continues while it is at most MAX_TRY_TIMES.
            // With 10, that is up to 11 passes and 55 seconds of waits. Any request still unfilled
            // after that is dropped without being sent.
            tryTimes++;
        } while(requests.Count > 0 && tryTimes <= MAX_TRY_TIMES);
    }

    IEnumerator DoRequest(Dictionary<string, string> request)
    {
        // Checks every RECALL_DELAY seconds until the device reports some network reachability.
        while (Application.internetReachability == NetworkReachability.NotReachable) {
            yield return new WaitForSeconds(RECALL_DELAY);
        }

        WWW www;
        // Without both a mime type and content, the request is a plain GET. Otherwise the content
        // is sent as UTF-8 bytes in a POST with that Content-Type.
        if (request["mime"].IsNullOrEmpty() || request["content"].IsNullOrEmpty()) {
            www = new WWW(request["url"]);
        }
        else {
            UTF8Encoding encoding = new UTF8Encoding();
            www = new WWW(request["url"], encoding.GetBytes(request["content"]), new Dictionary<string, string> {
                {"Content-Type", request["mime"]}
            });
        }
        ALNOMEX.Log.Write("Log", "ServerTunableTracker:: url = \"{0}\"\nmime = \"{1}\"\ncontent = \"{2}\"", request["url"], request["mime"], request["content"]);
        // Waits for the transfer to finish before the coroutine ends.
        yield return www;
    }

    /// <summary>
    /// Builds one pass's template values: level, version strings, content version, user and device
    /// ids, OS, advertising id and LAT, followed by additionalParams.
    /// </summary>
    Dictionary<string, object> GetParameters(IDictionary<string, object> additionalParams = null)
    {
        // Until DataCore exists, the templates get no values on a pass.
        if (!DataCore.isDataCoreCreated()) {
            return new Dictionary<string, object>();
        }
        ALNOMEX.Log.Write("Log", "GetParameters");

        Dictionary<string, object> result;
        try {
            result = new Dictionary<string, object>() {
                {"LEVEL",       DataCore.Instance.level},
                {"VERSION",     GeneratedVersion.VERSION.ToString(3)},
                {"VERSION_SHORT",     GeneratedVersion.VERSION.ToString(2)},
                {"CONTENT",     GeneratedVersion.APP_CONTENT_VERSION_DEFAULT},
                {"UID",         GameInfo.UserId},
                {"OSVERSION",   SystemInfo.operatingSystem},
                {"UDID",        GameInfo.DeviceId},
            };

            var advertisingId = AndroidInfo.advertisingId;
            // LAT is 1 when limit-ad-tracking is on or could not be read; otherwise it is 0.
            var lat = AndroidInfo.isLimitAdTrackingEnabled ? 1 : 0;
            result.Add("ADVERTISING_ID", advertisingId);
            result.Add("LAT", lat);

            if (additionalParams != null) {
                foreach (var pair in additionalParams) {
                    // Dictionary.Add throws on a key that is already present, so an additional key
                    // that matches a built-in one ends in the catch below.
                    result.Add(pair.Key, pair.Value);
                }
            }
        }
        catch (System.Exception e) {
            ALNOMEX.ExceptionLogger.Log(e, false);
            // Any failure yields an empty parameter set rather than a partial one.
            result = new Dictionary<string, object>();
        }
        return result;
    }
}
