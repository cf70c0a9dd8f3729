// Stand-in for Prime31's Amazon in-app purchasing plugin: AmazonIAP (calls), AmazonIAPManager (answers
// as static events), AmazonItem, AmazonReceipt. The store answers unpaid: every product asked about is
// unavailable and every purchase fails with a reason, unless a test sets TestMakePurchasesSucceed
// (Amazon's sandbox). Answers arrive on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using SdkSupport;
using UnityEngine;

public static class AmazonIAP
{
    // For tests only: the store takes every purchase as paid and lists each product asked about.
    public static bool TestMakePurchasesSucceed;

    static int receiptCount;

    public static void initiateItemDataRequest(string[] items)
    {
        if (items == null || items.Length == 0) { SdkCallbacks.Later(AmazonIAPManager.OnItemDataRequestFailed); return; }
        var skus = items;
        var unavailable = TestMakePurchasesSucceed ? new List<string>() : skus.ToList();
        var listed = TestMakePurchasesSucceed ? skus.Select(s => new AmazonItem(s)).ToList() : new List<AmazonItem>();
        SdkCallbacks.Later(() => AmazonIAPManager.OnItemDataRequestFinished(unavailable, listed));
    }

    public static void initiatePurchaseRequest(string sku)
    {
        if (!TestMakePurchasesSucceed)
        {
            SdkCallbacks.Later(() => AmazonIAPManager.OnPurchaseFailed("purchase of '" + sku + "' failed: no payment was made"));
            return;
        }
        var receipt = new AmazonReceipt(sku, "amzn1.receipt." + Guid.NewGuid().ToString("N") + "." + ++receiptCount);
        SdkCallbacks.Later(() => AmazonIAPManager.OnPurchaseSuccessful(receipt));
    }
}

// The object the game adds to receive the store's answers; it tells that the store is there once it
// starts (true: the sandbox, where purchases succeed).
public class AmazonIAPManager : MonoBehaviour
{
    public static event Action<bool> onSdkAvailableEvent;
    public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
    public static event Action itemDataRequestFailedEvent;
    public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
    public static event Action<string> purchaseFailedEvent;

    void Start() => onSdkAvailableEvent?.Invoke(AmazonIAP.TestMakePurchasesSucceed);

    internal static void OnItemDataRequestFinished(List<string> unavailableSkus, List<AmazonItem> items) => itemDataRequestFinishedEvent?.Invoke(unavailableSkus, items);
    internal static void OnItemDataRequestFailed() => itemDataRequestFailedEvent?.Invoke();
    internal static void OnPurchaseSuccessful(AmazonReceipt receipt) => purchaseSuccessfulEvent?.Invoke(receipt);
    internal static void OnPurchaseFailed(string reason) => purchaseFailedEvent?.Invoke(reason);
}

// The stand-in store knows no prices: a listed product has none.
public class AmazonItem
{
    public string sku;
    public string price;

    internal AmazonItem(string sku) { this.sku = sku; price = ""; }
}

public class AmazonReceipt
{
    public string sku;
    public string token;

    internal AmazonReceipt(string sku, string token) { this.sku = sku; this.token = token; }
}
