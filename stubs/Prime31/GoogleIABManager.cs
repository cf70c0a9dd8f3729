// Stand-in for Prime31's Google billing plugin: GoogleIABManager, the store's answers as static events.
using System;
using System.Collections.Generic;
using SdkSupport;

namespace Prime31
{
    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        static int generation;

        // Drops the answers still on their way; the subscribers stay.
        public static void reset() => generation++;

        internal static void Answer(Action answer)
        {
            int sent = generation;
            SdkCallbacks.Later(() => { if (sent == generation) answer(); });
        }

        internal static void OnBillingSupported() => billingSupportedEvent?.Invoke();
        internal static void OnBillingNotSupported(string error) => billingNotSupportedEvent?.Invoke(error);
        internal static void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) => queryInventorySucceededEvent?.Invoke(purchases, skus);
        internal static void OnQueryInventoryFailed(string error) => queryInventoryFailedEvent?.Invoke(error);
        internal static void OnPurchaseSucceeded(GooglePurchase purchase) => purchaseSucceededEvent?.Invoke(purchase);
        internal static void OnPurchaseFailed(string error) => purchaseFailedEvent?.Invoke(error);
        internal static void OnConsumePurchaseSucceeded(GooglePurchase purchase) => consumePurchaseSucceededEvent?.Invoke(purchase);
        internal static void OnConsumePurchaseFailed(string error) => consumePurchaseFailedEvent?.Invoke(error);
    }
}
