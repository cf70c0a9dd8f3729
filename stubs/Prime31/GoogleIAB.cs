// Stand-in for Prime31's Google billing plugin: GoogleIAB, the calls into the store. The store answers
// unpaid: it lists no product, every purchase fails with a reason and the inventory holds no purchase,
// unless a test sets TestMakePurchasesSucceed. Answers arrive on a later frame through GoogleIABManager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
    public static class GoogleIAB
    {
        // For tests only: the store takes every purchase as paid and lists each product asked about.
        public static bool TestMakePurchasesSucceed;

        static bool bound, logging;
        static int orderCount;
        static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

        public static void init(string publicKey)
        {
            bound = true;
            Log("init");
            if (string.IsNullOrEmpty(publicKey)) GoogleIABManager.Answer(() => GoogleIABManager.OnBillingNotSupported("no public key given"));
            else GoogleIABManager.Answer(GoogleIABManager.OnBillingSupported);
        }

        public static void enableLogging(bool shouldEnable) => logging = shouldEnable;

        public static void unbindService()
        {
            Log("unbindService");
            bound = false;
            GoogleIABManager.reset();
        }

        public static void queryInventory(string[] skus)
        {
            Log("queryInventory " + string.Join(",", skus ?? new string[0]));
            if (!bound) { GoogleIABManager.Answer(() => GoogleIABManager.OnQueryInventoryFailed(NotBound)); return; }
            var purchases = new List<GooglePurchase>(owned);
            var listed = TestMakePurchasesSucceed && skus != null ? skus.Select(s => new GoogleSkuInfo(s)).ToList() : new List<GoogleSkuInfo>();
            GoogleIABManager.Answer(() => GoogleIABManager.OnQueryInventorySucceeded(purchases, listed));
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            Log("purchaseProduct " + sku);
            string reason = null;
            if (!bound) reason = NotBound;
            else if (!TestMakePurchasesSucceed) reason = "purchase of '" + sku + "' failed: no payment was made";
            else if (owned.Any(p => p.productId == sku)) reason = "purchase of '" + sku + "' failed: item already owned";
            if (reason != null) { GoogleIABManager.Answer(() => GoogleIABManager.OnPurchaseFailed(reason)); return; }

            orderCount++;
            var fields = new Dictionary<string, object>
            {
                ["orderId"] = "GPA.0000-0000-0000-" + orderCount.ToString("D5"),
                ["productId"] = sku,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = (int)GooglePurchase.GooglePurchaseState.Purchased,
                ["developerPayload"] = developerPayload ?? "",
                ["purchaseToken"] = Guid.NewGuid().ToString("N") + "." + orderCount,
            };
            // Google signs each purchase's JSON, but here the signature is empty and originalJson
            // is only this dictionary serialized, so a signature check cannot pass.
            var purchase = new GooglePurchase(fields) { originalJson = JsonSerializer.Serialize(fields), signature = "" };
            owned.Add(purchase);
            GoogleIABManager.Answer(() => GoogleIABManager.OnPurchaseSucceeded(purchase));
        }

        public static void consumeProduct(string sku)
        {
            Log("consumeProduct " + sku);
            var purchase = bound ? owned.FirstOrDefault(p => p.productId == sku) : null;
            if (purchase == null)
            {
                string reason = bound ? "consume of '" + sku + "' failed: item not owned" : NotBound;
                GoogleIABManager.Answer(() => GoogleIABManager.OnConsumePurchaseFailed(reason));
                return;
            }
            owned.Remove(purchase);
            GoogleIABManager.Answer(() => GoogleIABManager.OnConsumePurchaseSucceeded(purchase));
        }

        public static void consumeProducts(string[] skus)
        {
            foreach (var sku in skus) consumeProduct(sku);
        }

        const string NotBound = "billing service is not bound: call init first";

        static void Log(string what)
        {
            if (logging) Debug.Log("GoogleIAB: " + what);
        }
    }
}
