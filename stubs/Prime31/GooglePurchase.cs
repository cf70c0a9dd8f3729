// Stand-in for Prime31's Google billing plugin: GooglePurchase (a purchase in Google Play's JSON
// fields) and GoogleSkuInfo (a product the store lists).
using System;
using System.Collections.Generic;

namespace Prime31
{
    public class GooglePurchase
    {
        public enum GooglePurchaseState { Purchased, Canceled, Refunded }

        public string orderId;
        public string productId;
        public string developerPayload;
        public string purchaseToken;
        public GooglePurchaseState purchaseState;
        public string originalJson;
        public string signature;

        public GooglePurchase(Dictionary<string, object> dict)
        {
            orderId = Text(dict, "orderId");
            productId = Text(dict, "productId");
            developerPayload = Text(dict, "developerPayload");
            purchaseToken = Text(dict, "purchaseToken");
            object state;
            if (dict.TryGetValue("purchaseState", out state) && state != null) purchaseState = (GooglePurchaseState)Convert.ToInt32(state);
        }

        static string Text(Dictionary<string, object> dict, string key)
        {
            object value;
            return dict.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }

    // The stand-in store knows no prices: a listed product carries its id as its title and no price.
    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
        public string description;
        public string price;
        public float priceValue;
        public string currencyCode;

        internal GoogleSkuInfo(string productId)
        {
            this.productId = productId;
            title = productId;
            description = "";
            price = "";
            currencyCode = "";
        }
    }
}
