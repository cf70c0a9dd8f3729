/*
 * Runs in-app purchases and price refreshes through the Amazon IAP plugin, one request at a time.
 * A public call stores its success and failure callbacks, sets the state and starts the native
 * request. The plugin's static events, subscribed while this component is enabled, later check the
 * state, apply the result and finish the operation. Finishing runs the chosen callback, clears
 * both callbacks and returns the state to None, which allows the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class StoreKitAmazon : MonoBehaviour, IStoreKit
{
    /// <summary>
    /// None means idle; any other value marks the single operation in flight.
    /// </summary>
    enum States { None, UpdateCards, PurchaseProducts }
    static StoreKitAmazon instance;
    States state = States.None;
    Action onCompleteHandler = null;
    Action onFailedHandler = null;

    public static StoreKitAmazon Instance
    {
        get
        {
            // The first access also creates an object carrying AmazonIAPManager, whose static
            // events deliver the results handled below.
            if (instance == null)
            {
                ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON  AmazonIAPManager gameobject create and add component AmazonIAPManager");
                var go = new GameObject("AmazonIAPManager");
                go.AddComponent<AmazonIAPManager>();
                instance = PersistentGameObject.GetOrAddComponent<StoreKitAmazon>();
            }
            return instance;
        }
    }

    public bool isBusy() { return state != States.None; }

    public void UpdateInventoryWithCompletion(Action updCompleted, Action updFailed, bool silent = false)
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: UpdateInventoryWithCompletion(): Update inventory, mode=" + Instance.state + " productIdentifiers=" + String.Join(",", StoreKit.productIdentifiers));
        // A second request while one is running is refused at once through its own failure
        // callback; the running request's callbacks are left untouched.
        if (!isBusy())
        {
            state = States.UpdateCards;
            onCompleteHandler = updCompleted;
            onFailedHandler = updFailed;
            AmazonIAP.initiateItemDataRequest(StoreKit.productIdentifiers);
        }
        else
        {
            ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: UpdateInventoryWithCompletion(): BUSY");
            if (updFailed != null)
                updFailed();
        }
    }

    public void Purchase(string product, Action DelegateSuccess, Action DelegateFaild)
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: Purchase('" + product + "'). state=" + state);
        if (!isBusy())
        {
            state = States.PurchaseProducts;
            onCompleteHandler = DelegateSuccess;
            onFailedHandler = DelegateFaild;
            AmazonIAP.initiatePurchaseRequest(product);
        }
        else
        {
            ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: Purchase(): BUSY");
            if (DelegateFaild != null)
                DelegateFaild();
        }
    }

    void OnEnable()
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: OnEnable");
        // The handlers are on static events, so they are removed in OnDisable to stop a disabled
        // or destroyed component from receiving results.
        AmazonIAPManager.onSdkAvailableEvent += AmazonIAPManager_onSdkAvailableEvent;
        AmazonIAPManager.itemDataRequestFailedEvent += AmazonIAPManager_itemDataRequestFailedEvent;
        AmazonIAPManager.itemDataRequestFinishedEvent += AmazonIAPManager_itemDataRequestFinishedEvent;
        AmazonIAPManager.purchaseFailedEvent += AmazonIAPManager_purchaseFailedEvent;
        AmazonIAPManager.purchaseSuccessfulEvent += AmazonIAPManager_purchaseSuccessfulEvent;
    }

    void OnDisable()
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: OnDisable");
        AmazonIAPManager.onSdkAvailableEvent -= AmazonIAPManager_onSdkAvailableEvent;
        AmazonIAPManager.itemDataRequestFailedEvent -= AmazonIAPManager_itemDataRequestFailedEvent;
        AmazonIAPManager.itemDataRequestFinishedEvent -= AmazonIAPManager_itemDataRequestFinishedEvent;
        AmazonIAPManager.purchaseFailedEvent -= AmazonIAPManager_purchaseFailedEvent;
        AmazonIAPManager.purchaseSuccessfulEvent -= AmazonIAPManager_purchaseSuccessfulEvent;
    }

    void AmazonIAPManager_onSdkAvailableEvent(bool obj)
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: AmazonIAPManager_onSdkAvailableEvent Test = " + obj);
    }

    /// <summary>
    /// An event arriving in the wrong state, such as a purchase result during a price refresh,
    /// throws instead of firing the other operation's callbacks.
    /// </summary>
    void AssertState(States mustState)
    {
        if (state != mustState)
            throw new System.Exception("STOREKIT_AMAZON: Unexpected current state '" + state + "' unstead of '" + mustState + "'");
    }

    void FinishOperation(Action callback)
    {
        // The callback runs before the state is reset, so a callback that starts a new request
        // sees the store as busy and is refused.
        if (callback != null)
            callback();
        onCompleteHandler = null;
        onFailedHandler = null;
        state = States.None;
    }

    void AmazonIAPManager_itemDataRequestFinishedEvent(List<string> arg1, List<AmazonItem> arg2)
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: itemDataRequest Succeeded, state = " + state + " Count = " + arg2.Count);

        AssertState(States.UpdateCards);
        foreach (var item in arg2)
        {
            ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: " + "    item.sku = " + item.sku);
            // StoreKit.cards is indexed in step with StoreKit.productIdentifiers; with identifiers
            // {"a","b"} a returned sku "b" updates cards[1], and an unknown sku gives -1 and is
            // skipped.
            var i = Array.IndexOf(StoreKit.productIdentifiers, item.sku);
            if (i >= 0)
            {
                StoreKit.cards[i].priceDisplayed = item.price;
            }
        }
        FinishOperation(onCompleteHandler);
    }

    void AmazonIAPManager_itemDataRequestFailedEvent()
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: itemDataRequest Failed, state = " + state);
        AssertState(States.UpdateCards);
        FinishOperation(onFailedHandler);
    }

    void AmazonIAPManager_purchaseSuccessfulEvent(AmazonReceipt obj)
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: purchase Succeeded, state = " + state);
        AssertState(StoreKitAmazon.States.PurchaseProducts);
        // Content is granted and the payment tracked before the success callback, so the callback
        // sees the purchase already applied.
        StoreKit.ProvideContent(obj.sku);
        Analytics.PaymentTrack(obj.token, obj.sku);
        FinishOperation(onCompleteHandler);
    }

    void AmazonIAPManager_purchaseFailedEvent(string obj)
    {
        ALNOMEX.Log.Inline("Log", "STOREKIT_AMAZON: purchase Failed, state = " + state);
        AssertState(States.PurchaseProducts);
        FinishOperation(onFailedHandler);
    }

}
