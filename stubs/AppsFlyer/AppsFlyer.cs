// Stand-in for the AppsFlyer SDK: no tracking service is reached; each tracked event goes to the log
// with the customer user id, and an event sent before the dev key is set is refused.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    static string devKey, customerUserId;

    public static void setAppsFlyerKey(string key) => devKey = key;

    public static void setCustomerUserID(string id) => customerUserId = id;

    public static void trackAppLaunch() => Track("app launch", null);

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) => Track(eventName, eventValues);

    static void Track(string eventName, Dictionary<string, string> values)
    {
        if (string.IsNullOrEmpty(devKey)) { Debug.LogWarning("AppsFlyer: no dev key set, '" + eventName + "' not tracked"); return; }
        string text = values == null ? "" : " {" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}";
        Debug.Log("AppsFlyer: " + eventName + " for user " + customerUserId + text);
    }
}
