using UnityEngine;
using System.Collections.Generic;

public class AppsFlyerClient : MonoBehaviour, ITracker {


    private static AppsFlyerClient _instance;


    void Awake() {
        _instance = this;
        Tracker.Add(this, true);
        DontDestroyOnLoad(gameObject);
        ALNOMEX.Log.Trace("AppsFlyerClient::Awake");
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setCustomerUserID(AppsFlyerCustomerID);
        AppsFlyer.trackAppLaunch();
    }

    public static string AppsFlyerCustomerID {
        get {
            return DeviceId.id;
        }
    }

    public static string AppsFlyerUID {
        get {
            string uid = string.Empty;

#if UNITY_ANDROID && !UNITY_EDITOR
			using(AndroidJavaClass jc = new AndroidJavaClass("com.ixvevik.aquapolisgame.AppsFlyerOverrideActivity")) {
				uid = jc.GetStatic<string>("AppsFlyerUID");
			}
#endif

            return uid;
        }
    }
    public static void TrackOneDollarPurchase() {
        if (_instance == null) {
            return;
        }

        _instance.InAppPurchase("OneDollarProduct", 1, 1.0f, "USD");
    }

    void ITracker.SetUserId(string userId) {
    }

    void ITracker.LevelUp(int level) {
    }

    void ITracker.InAppPurchase(string name, int quantity, float revenue, string currency) {
        if(DataCore.isTester) {
            return;
        }

        InAppPurchase(name, quantity, revenue, currency);
    }

    void InAppPurchase(string name, int quantity, float revenue, string currency) {
        ALNOMEX.Log.Trace("Appsflyer.InAppPurchase name:{0} quantity:{1} revenue:{2} currency:{3}", name, quantity, revenue, currency);

        var eventValues = new Dictionary<string, string>();
        eventValues.Add("af_currency", currency);
        // Revenue can be set in local currency ...
        eventValues.Add("af_revenue", StringConverter.ToString(revenue));
        eventValues.Add("af_quantity", StringConverter.ToString(quantity));
        eventValues.Add("af_content_id", name);

        AppsFlyer.trackRichEvent("af_purchase", eventValues);
        ALNOMEX.Log.Trace("AppsFlyer.trackRichEvent");
    }

    void ITracker.PlayerReachMarker() {
        Dictionary<string, string> actionValue = new Dictionary<string, string>();
        actionValue.Add("af_level", "7");
        AppsFlyer.trackRichEvent("af_level_achieved", actionValue);
    }

    void ITracker.FirstComixViewed() {
    }

    void ITracker.TutorialComplete() {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_tutorial_completion", eventValue);
    }
    void ITracker.SetUserName(string userName) {
    }
    void ITracker.SetGoogleUserId(string googleUserId) {
    }
    void ITracker.SetFacebookUserId(string facebookUserId) {
    }
}
