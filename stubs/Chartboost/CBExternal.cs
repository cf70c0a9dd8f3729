// Stand-in for the Chartboost SDK: CBExternal, its purchase tracking (the SDK's enums are in src).
// No analytics service is reached; the tracked purchase goes to the log.
using UnityEngine;

namespace ChartboostSDK
{
    public static class CBExternal
    {
        public static void trackInAppGooglePlayPurchaseEvent(string title, string description, string price, string currency, string productID, string purchaseData, string purchaseSignature)
        {
            Debug.Log("Chartboost: tracked Google Play purchase " + productID + " (" + title + ") " + price + " " + currency);
        }
    }
}
