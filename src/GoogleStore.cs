/*
 * Wraps the Prime31 Google Play billing calls so that only one billing operation runs at a time.
 * mCurrentOperation names the running operation. PendOperation starts work at once when that name
 * is empty; otherwise it waits frame by frame for up to ten seconds, then calls the timeout
 * action. Each public call subscribes its own success and failure handlers to GoogleIABManager
 * events only when its turn comes, and an unsub closure clears the busy name and removes those
 * handlers. Init must run before Reset, which reinitializes with the stored key; query, purchase
 * and consume failures trigger a Reset.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Diagnostics;
using Prime31;

// обвязка стора
internal static class GoogleStore
{

    static bool mInitialized;
    static string mCurrentOperation;
    /// <summary>
    /// Key from the last Init call; Reset reuses it and throws while it is null or empty.
    /// </summary>
    public static string mKey;
    private static readonly double TimeoutSeconds = 10;
    public static bool Initialized { get { return mInitialized; } }
    public static bool IsBusy { get { return !string.IsNullOrEmpty(mCurrentOperation); } }

    private static void CheckBusy(string op)
    {
        if (IsBusy)
            throw new InvalidOperationException("Operation " + op + " cant start. Because " + mCurrentOperation + " already running.");
    }

    /// <summary>
    /// If the wait exceeds TimeoutSeconds, the work is dropped and only timeout runs, so no event
    /// handlers get attached.
    /// </summary>
    private static IEnumerator WaitWhileBusyWorker(string operation, Action work, Action timeout)
    {
        var sw = new Stopwatch();
        sw.Start();
        // Coroutines resume one after another, so when the running operation ends, the first
        // waiter to resume claims the slot. The rest see IsBusy again and keep waiting.
        while (IsBusy)
        {
            if (sw.Elapsed.TotalSeconds > TimeoutSeconds)
            {
                ALNOMEX.Log.Write("GoogleStore", "Pended operation timeout:" + operation + ". Is blocked by:" + mCurrentOperation);
                timeout.fire();
                yield break;
            }
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        mCurrentOperation = operation;
        work.fire();
    }

    private static void PendOperation(string operation, Action work, Action timeout)
    {
        if (IsBusy)
        {
            ALNOMEX.Log.Write("GoogleStore", "Pend operation:" + operation);
            CoroutineHelper.StartCoroutineWrapper (WaitWhileBusyWorker(operation, work, timeout));
        }
        else
        {
            mCurrentOperation = operation;
            work.fire();
        }
    }

    public static void Reset(Action onSuccess = null, Action onFailed = null)
    {
        ALNOMEX.Log.Write("GoogleStore", "Reset");
        if (string.IsNullOrEmpty(mKey))
            throw new System.InvalidOperationException("Call init first.");
        // The service is unbound and the manager reset before the busy name is cleared, so Init
        // below starts at once instead of queueing behind a stale operation.
        GoogleIAB.unbindService ();
        GoogleIABManager.reset();
        mCurrentOperation = null;
        Init(mKey, onSuccess, onFailed);
    }

    public static void Init(string key, Action onSuccess = null, Action onFailed = null)
    {
        mKey = key;
        // Declared as null first so the handlers below can call unsub. It is assigned only after
        // them because it has to remove those very handlers.
        Action unsub = null;
        Action success = () => {
            unsub();
            mInitialized = true;
            onSuccess.fire();
        };
        Action<string> failed = message => {
            unsub();
            ALNOMEX.Log.Error("GoogleStore not initialized:" + message);
            onFailed.fire();
        };
        Action timeout = () => {
            unsub();
            ALNOMEX.Log.Error("GoogleStore failed: init.");
            onFailed.fire();
        };
        unsub = () => {
            mCurrentOperation = null;
            GoogleIABManager.billingSupportedEvent -= success;
            GoogleIABManager.billingNotSupportedEvent -= failed;
        };
        // The handlers are attached inside the work action, just before GoogleIAB.init, so a
        // pended Init does not react to events from the operation ahead of it.
        PendOperation("Init", 
             () => {
                GoogleIABManager.billingSupportedEvent += success;
                GoogleIABManager.billingNotSupportedEvent += failed;
                GoogleIAB.init (key);                
                // Plugin logging follows Unity's debug build flag.
                GoogleIAB.enableLogging (UnityEngine.Debug.isDebugBuild);
            }, timeout);
    }

    public static void QueryInventory(
        string[] skus,
        Action<List<GooglePurchase>, List<GoogleSkuInfo>> onSuccess,
        Action onFailed
        )
    {
        Action unsub = null;
        Action<List<GooglePurchase>, List<GoogleSkuInfo>> success = (inventory, allProducts) => {
            unsub();
            onSuccess.fire(inventory, allProducts);
        };
        // On failure the handlers are removed and the busy name cleared first, which lets Reset
        // start Init straight away; onFailed runs after that.
        Action<string> failed = message => {
            unsub();
            ALNOMEX.Log.Error("GoogleStore:QueryInventory failed:" + message);
            Reset();
            onFailed.fire();
        };
        Action timeout = () => {
            unsub();
            ALNOMEX.Log.Error("GoogleStore failed: query inventory.");
            onFailed.fire();
        };
        unsub = () => {
            mCurrentOperation = null;
            GoogleIABManager.queryInventorySucceededEvent -= success;
            GoogleIABManager.queryInventoryFailedEvent -= failed;
            // The query also listens to purchaseFailedEvent, so a purchase failure event during a
            // query ends the query as a failure.
            GoogleIABManager.purchaseFailedEvent -= failed;
        };
        PendOperation("QueryInventory",
            () => {
                GoogleIABManager.queryInventorySucceededEvent += success;
                GoogleIABManager.queryInventoryFailedEvent += failed;
                GoogleIABManager.purchaseFailedEvent += failed;
                GoogleIAB.queryInventory(skus);
            }, timeout);
    }

    public static void PurchaseProduct(string sku, 
        string payLoad,
        Action<GooglePurchase> onSuccess,
        Action onFailed
        )
    {
        Action unsub = null;
        Action<GooglePurchase> success = (gp) =>
        {
            unsub();
            onSuccess.fire(gp);
        };
        Action<string> failed = message =>
        {
            unsub();
            ALNOMEX.Log.Error("GoogleStore:PurchaseProduct failed:" + message);
            Reset();// после любой ошибки, чистим стор кэш
            onFailed.fire();
        };
        Action timeout = () =>
        {
            unsub();
            ALNOMEX.Log.Error("GoogleStore failed: purchase.");
            onFailed.fire();
        };
        unsub = () =>
        {
            mCurrentOperation = null;
            GoogleIABManager.purchaseSucceededEvent -= success;
            GoogleIABManager.purchaseFailedEvent -= failed;
        };
        PendOperation("PurchaseProduct", 
            () =>
            {
                GoogleIABManager.purchaseSucceededEvent += success;
                GoogleIABManager.purchaseFailedEvent += failed;
                // payLoad is passed to the plugin unchanged, together with the sku.
                GoogleIAB.purchaseProduct(sku, payLoad);   
            }, timeout);
    }

    public static void ConsumeProduct(string sku, Action<GooglePurchase> onSuccess, Action onFailed)
    {
        Action unsub = null;
        Action<GooglePurchase> success = (gp) =>
        {
            unsub();
            onSuccess.fire(gp);
        };
        Action<string> failed = message =>
        {
            unsub();
            ALNOMEX.Log.Error("GoogleStore:PurchaseProduct failed:" + message);
            Reset();// после любой ошибки, чистим стор кэш
            onFailed.fire();
        };
        Action timeout = () =>
        {
            unsub();
            ALNOMEX.Log.Error("GoogleStore failed: consume.");
            onFailed.fire();
        };
        unsub = () =>
        {
            mCurrentOperation = null;
            GoogleIABManager.consumePurchaseSucceededEvent -= success;
            GoogleIABManager.consumePurchaseFailedEvent -= failed;
            // Consume failures can arrive on either consumePurchaseFailedEvent or
            // purchaseFailedEvent, and both lead to the same handler.
            GoogleIABManager.purchaseFailedEvent -= failed;
        };
        PendOperation("ConsumeProduct",
            () =>
            {
                GoogleIABManager.consumePurchaseSucceededEvent += success;
                GoogleIABManager.consumePurchaseFailedEvent += failed;
                GoogleIABManager.purchaseFailedEvent += failed;
                GoogleIAB.consumeProduct(sku);
            }, timeout);
    }
}
