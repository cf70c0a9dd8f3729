/*
 * Implements the store interface for browser builds: a shared base class guards purchase and
 * inventory calls with one busy flag and leaves the platform payment step to subclasses, one per
 * platform. After a platform payment, the shared code fetches the user profile, confirms each
 * pending server purchase one at a time through the backend, grants the product's content when the
 * server answers "ok", then invalidates the profile. The same confirmation pass runs whenever a
 * profile arrives while the kit is idle. Awake subscribes to profile arrivals and OnDestroy
 * unsubscribes, so the component's lifetime bounds that pass.
 */
using UnityEngine;
using System;
using ALNOMEX;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

/**
 * Универсальный платежный сервис для любой вебигры
 */
public abstract class StoreKitWebGL : MonoBehaviour, IStoreKit {

	protected const string TAG = "StoreKitWebGL";

	#region IStoreKit

	/// <summary>
	/// Shared by purchase and inventory flows; any second request made while this is true fails at
	/// once instead of queuing.
	/// </summary>
	bool mIsBusy = false;

	bool IStoreKit.isBusy()
	{
		return mIsBusy;
	}

	void IStoreKit.UpdateInventoryWithCompletion(Action updCompleted, Action updFailed, bool silent)
	{
		Log.Write(TAG, "UpdateInventoryWithCompletion mIsBusy={0}", mIsBusy);
		if (mIsBusy)
		{
			updFailed.Fire();
		}
		else
		{
			mIsBusy = true;

			// Inventory update runs UpdateInventoryImplementation; implementations that never report
			// back are completed after one second. Only the first outcome is delivered.
			bool done = false;
			var completeAction = new Action(() => {
				if (done) return;
				done = true;
				mIsBusy = false;
				updCompleted.Fire();
			});

			var failAction = new Action<string>((reportMessage) => {
				if (done) return;
				done = true;
				mIsBusy = false;
				LogMonitor.ReportError(reportMessage);
				updFailed.Fire();
			});

			UpdateInventoryImplementation(completeAction, failAction);

			// This fallback fires the same guarded completion, so whichever comes first, the
			// implementation's callback or the one-second timer, decides the outcome.
			Timer.Delay(1f, completeAction);
		}
	}

	/// <summary>
	/// Busy stays set until the subclass calls one of the two callbacks below; these callbacks
	/// carry no done-guard, so each call clears busy and fires the caller's delegate.
	/// </summary>
	void IStoreKit.Purchase(string product, Action DelegateSuccess, Action DelegateFaild)
	{
        Log.Write(TAG, "Purchase({0}) mIsBusy={1}", product, mIsBusy);
		if (mIsBusy)
		{
			DelegateFaild.Fire();
		}
		else
		{
			mIsBusy = true;

            var failedAction = new Action<string>((reportMessage) => {
                Log.Write(TAG, "Purchase failedAction");
				mIsBusy = false;
				LogMonitor.ReportError(reportMessage);
				DelegateFaild.Fire();
			});

			var successAction = new Action(() => {
                Log.Write(TAG, "Purchase succeedAction");
                mIsBusy = false;
				DelegateSuccess.Fire();
			});

			PurchaseImplementation(
				product: product,
				onSuccess: successAction,
				onFail: failedAction
			);
		}
	}

    #endregion //IStoreKit

    /// <summary>
    /// Sent to the backend as payment_type so the server knows which platform the confirmed
    /// purchase came from.
    /// </summary>
    protected abstract string paymentType { get; }

    protected void ShowPaymentFailed()
    {
        GUIErrorPopup.Show(Localize.Text("payment_failed"), GUIWndSupport.SupportType.FINANCIAL);
    }

    //после выполнения платежного сценария опрашиваем сервер и производим выдачу всех произошедших платежей которые дощли до нашего сервера
    protected void ProcessPurchases(IList<UserProfile.Purchase> purchases, Action<List<UserProfile.Purchase>> onComplete = null) {
        // Starts the chain at index 0 with an empty result list; onComplete receives that list
        // once every purchase has been tried.
        ProcessNextPurchase(purchases, 0, new List<UserProfile.Purchase>(), onComplete);
    }

    /// <summary>
    /// Profile arrivals are handled only when no purchase or inventory update is running; then
    /// every purchase in the profile is confirmed, and a failure popup appears if any returned
    /// purchase is not marked succeeded.
    /// </summary>
    void UserProfile_Received(UserProfile obj) {
        if (!mIsBusy) {
            ProcessPurchases(obj.purchases, purchases => {
                if (purchases.Any(p => !p.succeeded)) { //если есть неуспешные случаи
                    ShowPaymentFailed();
                }
            });
        }
    }

    /// <summary>
    /// Confirms purchases strictly one after another: each backend answer recurses with index + 1,
    /// so only one payment.confirm request is in flight at a time.
    /// </summary>
    void ProcessNextPurchase(IList<UserProfile.Purchase> purchases, int index, List<UserProfile.Purchase> successful, Action<List<UserProfile.Purchase>> onComplete = null) {
        if (index >= purchases.Count) {
            // With no purchases at all the profile is left as is and onComplete gets an empty
            // list.
            if (purchases.Count > 0) {
                UserProfile.Invalidate(); //запрашиваем профайл обновленный где очищены все пройденные платежи
            }
            onComplete.Fire(successful); //выполняем логику после завершения процедуры платежа
            return;
        }

        Log.Write(TAG, "ProcessNextPurchase {0}/{1}", index + 1, purchases.Count);
        var purchase = purchases[index];
        ConfirmPurchase(
            purchase,
            ok => {
                if (ok) {
                    StoreKit.ProvideContent(purchase.productId);
                    Analytics.PaymentTrack(purchase.orderId, purchase.productId);
                }
                // Any purchase the backend answered for is collected, whether or not pay was "ok";
                // content is granted only for "ok". For three purchases where the second request
                // errors, the list ends with the first and third.
                successful.Add(purchase);
                ProcessNextPurchase(purchases, index + 1, successful, onComplete);
            },
            () => {
                // A backend error skips this purchase without adding it to the list and moves on,
                // so one failing request does not stop the rest.
                ProcessNextPurchase(purchases, index + 1, successful, onComplete);
            }
        );
    }

    /// <summary>
    /// Sends the purchase id, platform type and the paid amount and currency to the backend;
    /// onSuccess gets true only when the reply's "pay" field equals "ok", and onFailed runs when
    /// the request itself fails.
    /// </summary>
    void ConfirmPurchase(UserProfile.Purchase purchase, Action<bool> onSuccess = null, Action onFailed = null) {
        var amt = new {
            pay_amount = purchase.payAmount,
            pay_currency = purchase.payCurrency
        };

        var data = JsonObject.FromObject(amt);
        BackEndRequest.CallWithSession("payment.confirm", new { payment_type = paymentType, purchase_id = purchase.id, data = data },
            json => {
                Log.Write(TAG, "payment.confirm json=" + json);
                // A reply without a "pay" key counts as an empty string, so it is treated as not
                // ok and reported.
                var pay = json.Contains("pay") ? (string)json["pay"] : string.Empty;
                bool ok = (pay == "ok");
                if (!ok) {
                    LogMonitor.ReportError(string.Format("[StoreKitWebGL] payment.confirm pay={0} json={1}", pay, json));
                }
                onSuccess.Fire(ok);
            },
            ber => {
                LogMonitor.ReportError(string.Format("[StoreKitWebGL] payment.confirm BackEndResult={0}", ber));
                onFailed.Fire();
            }
        );
    }

    // Callbacks
    void Awake() {
        // Subscribing here and removing in OnDestroy keeps a destroyed component from handling
        // profiles.
        UserProfile.Received += UserProfile_Received;
    }

    void OnDestroy() {
        UserProfile.Received -= UserProfile_Received;
    }


    void WebGLPlugin_Focused() {
        OnFocused();
    }

    /// <summary>
    /// The base class does nothing on focus; subclasses override it, as the Spil kit does to stop
    /// its polling.
    /// </summary>
    protected virtual void OnFocused() {
    }

	protected abstract void UpdateInventoryImplementation(Action onSuccess, Action<string> onFail);
    protected abstract void PurchaseImplementation(string product, Action onSuccess, Action<string> onFail);

    /// <summary>
    /// Lets the caller's purchase flow finish as successful and then tells the user the payment is
    /// still being processed.
    /// </summary>
    protected void ReportPaymentProcessing(Action onSuccess) {
        Log.Write(TAG, "Purchase paymentProcessingAction");
        onSuccess();
        GUIErrorPopup.Show(Localize.Text("payment_processing"), GUIWndSupport.SupportType.TECHNICAL);
    }

    /// <summary>
    /// Waits delaySeconds, requests a fresh profile and confirms its purchases; onSuccess runs if
    /// at least one returned purchase succeeded, the failure popup if any did not, and when none
    /// came back onNothing runs, or the processing notice if onNothing is null. A failed profile
    /// request also ends in the processing notice.
    /// </summary>
    protected void TryProvideContent(Action onSuccess, Action onNothing = null, float delaySeconds = 3f)
    {
        Log.Write(TAG, "Purchase tryProvideContentAction - wait a couple of seconds to make complete purchase more probable");
        Timer.Delay(this, delaySeconds, () => {
            Log.Write(TAG, "Purchase UserProfile.Request - for server events check");
            UserProfile.Request(profile => {
                Log.Write(TAG, "Purchase tryProvideContentAction UserProfile.Request profile.purchases.Count={0}", profile.purchases.Count);
                ProcessPurchases(profile.purchases, successful => {
                    var succeeded = successful.Count(p => p.succeeded);
                    var failed = successful.Count(p => !p.succeeded);
                    Log.Write(TAG, "Purchase tryProvideContentAction ProcessPurchases successful.Count={0}, succeeded={1}, failed={2}", successful.Count, succeeded, failed);
                    // These checks are independent: with one succeeded and one failed purchase,
                    // both onSuccess and the failure popup run.
                    if (succeeded > 0) {
                        onSuccess();
                    }
                    if (failed > 0) {
                        ShowPaymentFailed();
                    }
                    if (successful.Count == 0) {
                        if (onNothing != null) {
                            onNothing();
                        } else {
                            ReportPaymentProcessing(onSuccess);
                        }
                    }
                });
            }, () => {
                LogMonitor.ReportError("Purchase: UserProfile request failed");
                ReportPaymentProcessing(onSuccess);
            });
        });
    }

}


#region Facebook

public class StoreKitWebGL_FB : StoreKitWebGL {

    protected override string paymentType {
        get {
            return "facebook";
        }
    }

	protected override void UpdateInventoryImplementation(Action onSuccess, Action<string> onFail)
    {
    }

    #region IStoreKit

    protected override void PurchaseImplementation(string product, Action onSuccess, Action<string> onFail) {
        Log.Write(TAG, "Purchase: Facebook.Unity.FB.Canvas.Pay({0})", product);
        // Opens the Facebook canvas payment dialog for the product with quantity 1 and the
        // optional arguments left null; the callback below turns the result into onSuccess or
        // onFail.
        FB.Canvas.Pay(
            product,
            "purchaseitem",
            1,
            null, null,
            null,
            null,
            null,
            result => {
                Log.Write(TAG, "Facebook.Unity.FB.Canvas.Pay result.RawResult={0}", result.RawResult);
                var error = result.Error;
                // An SDK-level error takes priority; only when it is empty is the error_message
                // field of the result dictionary consulted.
                if (String.IsNullOrEmpty(result.Error)) { // NO Error from FB => check results
                    error = GetPayResultString(result, "error_message");
                }
                // Success needs both an empty error text and an error_code of 0.
                if (String.IsNullOrEmpty(error) && GetPayResultInt(result, "error_code") == 0) { // NO Error => Success
                    var status = GetPayResultString(result, "status");
                    switch (status) {
                        // Completed payments still go through the server check, since content is
                        // granted only after the backend confirms the purchase.
                        case "completed"://Success
                            TryProvideContent(onSuccess);
                            break;
                        case "initiated"://request Buy dialog
                        case "failed":  //Failed or Canceled
                            ReportPaymentProcessing(onSuccess);
                            break;
                        default:
                            onFail(string.Format("StoreKitWebGL: Facebook.Unity.FB.Canvas.Pay unknown status={0}", status));
                            break;
                    }
                } else {
                    onFail(String.Format("StoreKitWebGL: Facebook.Unity.FB.Canvas.Pay FAILED with error={0} error_code={1}", error, GetPayResultInt(result, "error_code")));
                }
            });
    }

    #endregion

    /// <summary>
    /// The lookup's success flag is ignored, so the caller gets whatever value the lookup wrote to
    /// the out argument.
    /// </summary>
    static string GetPayResultString(IPayResult result, string key) {
        string value;
        result.ResultDictionary.TryGetStringValue(key, out value);
        return value;
    }

    static int GetPayResultInt(IPayResult result, string key) {
        int value;
        result.ResultDictionary.TryGetIntValue(key, out value);
        return value;
    }

}
#endregion

#region Ok
public class StoreKitWebGL_OK : StoreKitWebGL {

    protected override string paymentType {
        get {
            return "ok";
        }
    }

	protected override void UpdateInventoryImplementation(Action onSuccess, Action<string> onFail)
    {
    }

    #region IStoreKit

    protected override void PurchaseImplementation(string product, Action onSuccess, Action<string> onFail) {
    }

    #endregion
}
#endregion

#region Spil

public class StoreKitWebGL_Spil : StoreKitWebGL {

    /// <summary>
    /// Hides the base tag only for code in this class; inherited base methods keep logging with the
    /// base tag.
    /// </summary>
    new const string TAG = "StoreKitWebGL_Spil";

    public StoreKitWebGL_Spil()
    {
    }

    protected override string paymentType {
        get {
            return "spil";
        }
    }

	protected override void UpdateInventoryImplementation(Action onSuccess, Action<string> onFail)
    {
        // Prices are shown in dollars from the real price, and the numeric value is rounded to a
        // whole number, so a real price of 4.99 gives "$4.99" and 5.
        StoreKit.cards.ForEach(x => {
            x.priceDisplayed = string.Format("${0}", x.priceReal);
            x.priceValue = Mathf.Round(x.priceReal);
        });
		onSuccess.Fire();
    }

    #region IStoreKit

    /// <summary>
    /// The purchase is reported as successful as soon as the selection screen is shown; the actual
    /// payment is then detected by polling the profile.
    /// </summary>
    protected override void PurchaseImplementation(string product, Action onSuccess, Action<string> onFail) {
        SpilGamesProvider.API.ShowPaymentSelectionScreen(product);
		onSuccess.Fire();
		WaitForUserPurchase();
    }

    #endregion

    /// <summary>
    /// After a three-second delay, requests the profile and reports true only when it holds at
    /// least one purchase; a failed request reports false.
    /// </summary>
    void CheckUserPurchases(Action<bool> onComplete) {
        Log.Write(TAG, "CheckUserPurchases");
        Timer.Delay(this, 3.0f, () => {
            Log.Write(TAG, "CheckUserPurchases UserProfile.Request");
            UserProfile.Request(profile => {
                Log.Write(TAG, "CheckUserPurchases UserProfile.Request profile.purchases.Count=" + profile.purchases.Count);
                onComplete(profile.purchases.Count > 0);
            }, () => {
                Log.Write(TAG, "CheckUserPurchases UserProfile.Request FAILED");
                onComplete(false);
            });
        });
    }

    /// <summary>
    /// True while a polling loop is running; clearing it stops the loop after its current check.
    /// </summary>
    bool _WaitForUserPurchaseStarted;

    /// <summary>
    /// Starts at most one loop: a second purchase while polling is running adds no new loop. The
    /// loop repeats the three-second check until a purchase shows up or the flag is cleared.
    /// </summary>
    void WaitForUserPurchase() {
        Log.Write(TAG, "WaitForUserPurchase _WaitForUserPurchaseStarted=" + _WaitForUserPurchaseStarted);
        if (!_WaitForUserPurchaseStarted) {
            _WaitForUserPurchaseStarted = true;
            Action tryAction = null;
            tryAction = () => {
                CheckUserPurchases(ok => {
                    if (ok) {
                        _WaitForUserPurchaseStarted = false;
                    } else {
                        // Rechecking the flag here lets OnFocused end the loop between checks.
                        if (_WaitForUserPurchaseStarted) {
                            tryAction();
                        }
                    }
                });
            };
            tryAction();
        }
    }

    /// <summary>
    /// Stops the purchase polling when the page regains focus.
    /// </summary>
    protected override void OnFocused() {
        Log.Write(TAG, "OnFocused _WaitForUserPurchaseStarted=" + _WaitForUserPurchaseStarted);
        _WaitForUserPurchaseStarted = false;
    }

}

#endregion

#region VK
public class StoreKitWebGL_VK : StoreKitWebGL
{

    protected override string paymentType {
        get {
            return "vk";
        }
    }

	protected override void UpdateInventoryImplementation(Action onSuccess, Action<string> onFail)
    {
    }

    #region IStoreKit

    protected override void PurchaseImplementation(string product, Action onSuccess, Action<string> onFail) {
    }

    #endregion
}
#endregion
