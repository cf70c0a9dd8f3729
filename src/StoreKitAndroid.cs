/*
 * Runs Google Play in-app billing as one state machine: a purchase or an inventory refresh starts
 * only from NONE, and every flow begins with an inventory query whose result is handled according
 * to the current state. A purchase checks that the product is in the returned SKUs and launches
 * the store dialog. Success or failure of the dialog switches to CONSUME_PURCHASES and queries
 * again, so every owned purchase goes through backend validation. Each purchase with Purchased
 * state is confirmed with the backend and content is granted. Granted purchase tokens are
 * persisted by ProvidedTool so content is not granted twice, then every validated id is consumed.
 * When the last consume returns, the caller's callback fires and the state returns to NONE. An
 * application pause holds new purchases and defers consumption, and resuming runs Reset, which
 * re-initialises a flow that has not moved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ChartboostSDK;
using ALNOMEX;
using MiniJSON;
using Prime31;


public class StoreKitAndroid : MonoBehaviour, IStoreKit
	{
		/// <summary>
		/// SKUs from the latest inventory query; set to null when a purchase starts so the
		/// PURCHASE_PRODUCT branch sees only the fresh result.
		/// </summary>
		private List<GoogleSkuInfo> productsSku;
		/// <summary>
		/// Purchases from the latest inventory query; ValidatePurchases keeps only those in
		/// Purchased state.
		/// </summary>
		private List<GooglePurchase> productPurchases;
		private string currentPurchasedProduct;
		/// <summary>
		/// Product ids waiting to be consumed. Each validation coroutine adds one id as it ends,
		/// and consumePurchaseSucceededEvent removes them. A non-empty list when ValidatePurchases
		/// starts means an earlier pass has not finished consuming.
		/// </summary>
		private readonly List<string> arrProductIdsForConsume = new List<string>();
		private Action delegatePurchaseFailed;
		private Action delegateAllPurchasesSuccess;
		private Action delegateUpdateInventoryCompleted;
		private Action delegateUpdateInventoryFailed;
		private static StoreKitAndroid instance;
		/// <summary>
		/// Backing field for state; assign through the property so transitions are logged.
		/// </summary>
		private eState mState = eState.NONE;

		private const string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		/// <summary>
		/// Set only by the billing supported/not supported events; StartFlow will not query
		/// inventory until it is true.
		/// </summary>
		private bool bilingIsSupported;
		/// <summary>
		/// Last non-empty currency code seen during a refresh; it is kept across refreshes and
		/// drives the currency rate update.
		/// </summary>
		private string currencyCode;

		private const string ANALYTICS_PROCESS = "storeKitAndroid";
		private const string paymentType = "google";

		private static void ProcessStep(string step, string data = null)
		{
			Analytics.ProcessStep(ANALYTICS_PROCESS, step, data);
		}

		public enum eState
		{
			NONE,
			CONSUME_PURCHASES,
			PURCHASE_PRODUCT,
			UPDATE_CARDS,
			UPDATE_CARDS_SILENT,
		}

		/// <summary>
		/// Transitions into or out of PURCHASE_PRODUCT or CONSUME_PURCHASES are reported to
		/// analytics, for example "NONE=&gt;PURCHASE_PRODUCT". A change such as
		/// UPDATE_CARDS=&gt;NONE is only traced.
		/// </summary>
		private eState state
		{
			get { return mState; }
			set
			{
				if (value == eState.PURCHASE_PRODUCT
					|| mState == eState.PURCHASE_PRODUCT
					|| value == eState.CONSUME_PURCHASES
					|| mState == eState.CONSUME_PURCHASES)
				{
					ProcessStep("stateChange", string.Format("{0}=>{1}", mState, value));
				}

				mState = value;
				Log.Trace("STOREKIT_ANDROID: set state=" + state);
			}
		}

		/// <summary>
		/// On first access this adds the component to the persistent object, initialises the plugin
		/// and subscribes to pause events. Because instance is non-null afterwards, the pause
		/// handler is attached only once.
		/// </summary>
		public static StoreKitAndroid Instance
		{
			get
			{
				if (instance == null)
				{
					instance = PersistentGameObject.GetOrAddComponent<StoreKitAndroid>();
					instance.InitPlugin();
					DataCore.ApplicationPaused += DataCore_ApplicationPaused;
				}
				return instance;
			}
		}

		/// <summary>
		/// A pause sets the flag, which makes Purchase wait and makes the last validation skip
		/// consumption. A resume leaves clearing the flag to Reset.
		/// </summary>
		private static void DataCore_ApplicationPaused(bool paused)
		{
			Log.Trace("STOREKIT_ANDROID: ApplicationPaused = " + paused);

			if (!paused)
			{
				instance.Reset();
			}
			else
			{
				instance.pause = paused;
			}
		}

		/// <summary>
		/// After a delay, an idle state just clears pause. A state identical to the one seen before
		/// the delay is treated as stuck: it is forced to NONE, the plugin is re-initialised and
		/// the store is reset. A state that changed means a flow is still moving, so the check is
		/// scheduled again.
		/// </summary>
		private void Reset()
		{
			// Captured before the delay so the callback can tell whether the flow progressed
			// meanwhile.
			eState prevState = state;

			Timer.Delay(this, 2, () =>
			{
				if (state == eState.NONE)
				{
					pause = false;
				}
				else if (prevState == state)
				{
					Log.Trace("STOREKIT_ANDROID: Reset() state=" + state);
					ProcessStep("reset", string.Format("state={0}", state));

					state = eState.NONE;
					// Clearing the flag makes the following InitPlugin really call init and
					// resubscribe instead of returning early.
					_initialized = false;
					InitPlugin();

					if (GoogleStore.Initialized)
					{
						GoogleStore.Reset();
					}

					pause = false;
				}
				else
				{
					Reset();
				}
			});
		}

		private bool pause = false;
		private bool _initialized = false;

		/// <summary>
		/// Runs once per _initialized cycle. Subscribe unsubscribes first, so re-initialising after
		/// Reset does not attach the handlers twice.
		/// </summary>
		public void InitPlugin()
		{
			if (_initialized) return;
			_initialized = true;
			GoogleIAB.init(base64EncodedPublicKey);
			GoogleIAB.enableLogging(false);
			Subscribe();
		}

		public static void StopPlugin()
		{
			Instance.Unsubscribe();
			GoogleIAB.unbindService();
		}

		private void Subscribe()
		{
			// Removing a delegate that is not attached is a no-op in C#, so this keeps each
			// handler attached at most once.
			Unsubscribe();
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		}

		private void Unsubscribe()
		{
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
			GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		}

		/// <summary>
		/// While paused, the predicate is polled with interval 1 and the call is retried once the
		/// pause clears; returning false ends the wait. Only a NONE state accepts the purchase. Any
		/// other state fails the call at once, with nothing queued.
		/// </summary>
		public void Purchase(string product, Action DelegateSuccess, Action DelegateFaild)
		{
			if(pause)
			{
				Timer.WaitWhile(()=>
					{
						if(!pause)
						{
							Purchase(product, DelegateSuccess, DelegateFaild);
						}
						return pause;
					}, 1);
				return;
			}

			Log.Trace("STOREKIT_ANDROID: start purchase, state="+ state);
			if (state == eState.NONE)
			{
				currentPurchasedProduct = product;
				delegateAllPurchasesSuccess = DelegateSuccess;
				delegatePurchaseFailed = DelegateFaild;
				// Drops callbacks left from an earlier refresh, including those ValidatePurchases
				// appends, so they cannot run during this purchase.
				delegateUpdateInventoryCompleted = null;
				productsSku = null;
				state = eState.PURCHASE_PRODUCT;
				StartFlow ();
			}
			else 
			{
				Log.Trace ("STOREKIT_ANDROID: Purchase(): busy");
				if (DelegateFaild != null) DelegateFaild ();
			}
		}

		/// <summary>
		/// silent only selects UPDATE_CARDS_SILENT, which every branch here treats like
		/// UPDATE_CARDS. A busy store fires updFailed immediately.
		/// </summary>
		public void UpdateInventoryWithCompletion(Action updCompleted, Action updFailed, bool silent = false)
		{
			Log.Trace("STOREKIT_ANDROID: UpdateInventoryWithCompletion(): Update inventory, mode=" + state + " silent=" + silent);

			if (state == eState.NONE)
			{
				state = silent ? eState.UPDATE_CARDS_SILENT : eState.UPDATE_CARDS;
				delegateUpdateInventoryCompleted = updCompleted;
				delegateUpdateInventoryFailed = updFailed;
				StartFlow ();			
			}
			else
			{
				Log.Trace("STOREKIT_ANDROID: UpdateInventoryWithCompletion(): BUSY");
				updFailed.Fire();
			}				
		}

		/// <summary>
		/// Every flow enters here. The inventory result arrives in queryInventorySucceededEvent,
		/// which branches on state. Until init and billing support are both confirmed, the query is
		/// deferred to WaitInitPlugin.
		/// </summary>
		private void StartFlow()
		{
			if (!_initialized || !bilingIsSupported)
			{
				StartCoroutine(WaitInitPlugin());
				return;
			}

			GoogleIAB.queryInventory(StoreKit.productIdentifiers);
		}

		/// <summary>
		/// Polls once per second, up to five times. If billing becomes supported after 2.5 s, the
		/// loop ends after the third wait and StartFlow runs again. Otherwise the purchase failure
		/// callback fires.
		/// </summary>
		IEnumerator WaitInitPlugin()
		{
			int attemptsCounter = 0;
			while(attemptsCounter < 5 && !bilingIsSupported)
			{
				yield return new WaitForSeconds(1);
				attemptsCounter++;
			}

			if (!bilingIsSupported || !_initialized)
			{
				delegatePurchaseFailed.Fire();
			}
			else
			{
				StartFlow();
			}
		}

		private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			Log.Trace ("STOREKIT_ANDROID: inventory succeed, state = " + state + ", currentPurchasedProduct = " + currentPurchasedProduct);
			productsSku = skus;
			productPurchases = purchases;

			// Drops stored tokens no longer present in the store's purchase list, so the provided
			// list only holds purchases that are still unconsumed.
			ProvidedTool.UpdateProvided(purchases);

			switch (state)
			{
				case eState.UPDATE_CARDS:
				case eState.UPDATE_CARDS_SILENT:
					foreach (GoogleSkuInfo sku in skus)
					{
						// The index into productIdentifiers is reused for StoreKit.cards, so both
						// arrays must list products in the same order.
						int index = Array.IndexOf(StoreKit.productIdentifiers, sku.productId);
						if (index >= 0)
						{
							var card = StoreKit.cards[index];
							card.priceDisplayed = sku.price;
							card.priceValue = sku.priceValue;
							card.currencyCode = sku.currencyCode;
							if(card.currencyCode.IsNullOrEmpty())
							{
								LogMonitor.ReportError(string.Format("Currency code not set for productId={0}", sku.productId));
							}
							else
							{
								currencyCode = card.currencyCode;
							}
						}
					}

					// The currency rate is refreshed only once some SKU has reported a currency
					// code; validation then runs from its success callback.
					if(!currencyCode.IsNullOrEmpty())
					{
						BankCardsInfo.UpdateCurrencyRate(currencyCode,
							() =>
							{
							bool haveDiscount = false;
							foreach(BankCardData card in StoreKit.cards)
							{
								// The sale icon is shown when at least one discounted card is also
								// among the SKUs the store returned.
								if(card.isDiscount && skus.Find(x=> x.productId == card.productID) != null)
								{
									haveDiscount = true;
									break;
								}
							}
							
							if(haveDiscount)
							{
								GUIBankSaleIcon.AddIcon();
							}
							else
							{
								GUIBankSaleIcon.RemoveIcon();
							}
							ValidatePurchases();
							},
							() => LogMonitor.ReportError("STOREKIT_ANDROID: error getting currency rate"));
					}
					else
					{
						ValidatePurchases();
					}
					break;

				case eState.PURCHASE_PRODUCT:
					bool done = false;
					foreach (GoogleSkuInfo sku in productsSku)
					{
						if (sku.productId == currentPurchasedProduct)
							done = true;
					}

					ProcessStep("queryInventoryPurchase", string.Format("currentPurchasedProduct={0} exist={1}", currentPurchasedProduct, done));
					if (done)
					{
						// The developer payload joins user id, level and build version with
						// commas.
						GoogleIAB.purchaseProduct(currentPurchasedProduct, GameInfo.UserId + "," + DataCore.Instance.level.ToString() + "," + GameInfo.AppBuildVersion);
					}
					else
					{
						LogMonitor.ReportError("STOREKIT_ANDROID: eState.PURCHASE_FAILD Not Exist ProductId in store list: '" + currentPurchasedProduct + "'");
						state = eState.NONE;
						delegatePurchaseFailed.Fire();
					}
					break;

				// Reached after a purchase event. The re-query supplies the store's current
				// purchase list, which is then validated.
				case eState.CONSUME_PURCHASES:
					ValidatePurchases();
					break;

				default:
					Log.Warning("STOREKIT_ANDROID: default case in inventoree_succeed");
					break;
			}
		}

		/// <summary>
		/// Any failure ends the flow; only the refresh failure callback is fired.
		/// </summary>
		private void queryInventoryFailedEvent(string error)
		{
			Log.Trace("STOREKIT_ANDROID: state=" + state);
			if (
				(state == eState.PURCHASE_PRODUCT) ||
				(state == eState.CONSUME_PURCHASES)
				)
			{
				ProcessStep("queryInventoryFailed", error);
			}

			state = eState.NONE;
			delegateUpdateInventoryFailed.Fire();
			Log.Trace("STOREKIT_ANDROID: inventory failed:" + error);
		}

		/// <summary>
		/// With ids queued, all are consumed in one call and the flow ends in
		/// consumePurchaseSucceededEvent. With none queued, the flow ends here.
		/// </summary>
		private void ConsumePurchases()
		{
			Log.Trace("STOREKIT_ANDROID: ConsumePurchases(): consume products count = " + arrProductIdsForConsume.Count);
			if (arrProductIdsForConsume.Count > 0)
			{
				ProcessStep("consumePurchases", string.Format("{0}:{1}", arrProductIdsForConsume.Count, string.Join(",", arrProductIdsForConsume.ToArray())));
				GoogleIAB.consumeProducts(arrProductIdsForConsume.ToArray());
			}
			else
			{
				if (state == eState.UPDATE_CARDS
					|| state == eState.UPDATE_CARDS_SILENT
					)
				{
					delegateUpdateInventoryCompleted.Fire();
					AllOperationsComplete();
				}
				else
				{
					AllOperationsComplete();
				}
				state = eState.NONE;
			}
		}

		/// <summary>
		/// Content is not granted here. A known product restarts the flow in CONSUME_PURCHASES, so
		/// the grant happens only after the re-queried purchase passes backend validation.
		/// </summary>
		private void purchaseSucceededEvent(GooglePurchase purchase)
		{
			var arrKeys = new List<string>(StoreKit.productIdentifiers);
			if (arrKeys.IndexOf(purchase.productId) > -1)
			{
				ProcessStep("purchaseSucceeded", ToString(purchase));
				Log.Trace("STOREKIT_ANDROID: purchase succeed " + purchase.productId);
				state = eState.CONSUME_PURCHASES;
				StartFlow();
			}
			else
			{
				ProcessStep("purchaseSucceeded", string.Format("FAILED: '{0}' not found amoung StoreKit.productIdentifiers", ToString(purchase)));
				LogMonitor.ReportError("STOREKIT_ANDROID: eState.PURCHASE_FAILD purchaseSucceededEvent() incorect product: " + ToString(purchase));
				delegatePurchaseFailed.Fire();
			}
		}

		/// <summary>
		/// A failed dialog also re-queries and validates, so a purchase the store already holds
		/// still gets granted and consumed.
		/// </summary>
		private void purchaseFailedEvent(string error)
		{
			Log.Trace("STOREKIT_ANDROID: state=" + state + ", purchaseFailedEvent():" + error + ", try to consume");

			state = eState.CONSUME_PURCHASES;
			StartFlow();
		}

		/// <summary>
		/// The token is removed from the provided list for any consumed purchase. Only ids that
		/// were queued advance the flow: queue [a,b], consume a leaves [b], consume b leaves [] and
		/// completes.
		/// </summary>
		private void consumePurchaseSucceededEvent(GooglePurchase purchase)
		{
			Log.Trace("STOREKIT_ANDROID: Consume succeed " + purchase.productId + ":" + arrProductIdsForConsume.Count + ":" + arrProductIdsForConsume.Contains(purchase.productId));
			ProvidedTool.RemoveProvided(purchase);

			if (arrProductIdsForConsume.Contains(purchase.productId))
			{
				ProcessStep("consumePurchaseSucceeded", ToString(purchase));
				// List.Remove drops only the first match, so an id queued twice needs two consume
				// events.
				arrProductIdsForConsume.Remove(purchase.productId);
				if (arrProductIdsForConsume.Count == 0)
				{
					Log.Trace("STOREKIT_ANDROID: consumed all");
					AllOperationsComplete();
				}
			}
			else
			{
				ProcessStep("consumePurchaseSucceeded", string.Format("FAILED: '{0}' not found in arrProductIdsForConsume list", ToString(purchase)));
				LogMonitor.ReportError(string.Format("STOREKIT_ANDROID: consumePurchaseSucceededEvent: {0} is not expected to be consumed. VALIDATION SKIPPED", ToString(purchase)));
			}
		}

		private void consumePurchaseFailedEvent(string error)
		{
			string arrPurchasesForConsume = string.Join(",", arrProductIdsForConsume.ToArray());
			
			ProcessStep("consumePurchaseFailed", string.Format("FAILED: '{0}' list({1})={2}", error, arrProductIdsForConsume.Count, arrPurchasesForConsume));
			LogMonitor.ReportError(string.Format("STOREKIT_ANDROID: consume failed with '{0}'. arrProductIdsForConsume({1})={2}", error, arrProductIdsForConsume.Count, arrPurchasesForConsume));

			state = eState.NONE;
			delegatePurchaseFailed.Fire();
		}

		private void ValidatePurchases()
		{
			if(arrProductIdsForConsume.Count > 0)
			{
				Log.Trace("STOREKIT_ANDROID: Consume earlier purchases before validating");

				// The appended handler runs when the refresh completion fires and starts a fresh
				// CONSUME_PURCHASES pass on the next frame, after the current flow has reset to
				// NONE.
				delegateUpdateInventoryCompleted += () =>
				{
					Timer.WaitForEndOfFrame(() =>
					{
						state = eState.CONSUME_PURCHASES;
						StartFlow();
					});
				};
				ConsumePurchases();
				return;
			}
			arrProductIdsForConsume.Clear();
			ValidateProducts(productPurchases.Where(gp => gp.purchaseState == GooglePurchase.GooglePurchaseState.Purchased).ToList());
		}

		/// <summary>
		/// Starts one coroutine per purchase, all sharing one copy of the list; whichever finishes
		/// last starts consumption. An empty list goes straight to ConsumePurchases.
		/// </summary>
		private void ValidateProducts(List<GooglePurchase> purchases)
		{
			Log.Trace("STOREKIT_ANDROID: ValidateProducts() count=" + purchases.Count);
			// A copy lets coroutines remove entries without altering the list being iterated.
			var allPurchases = purchases.ToList();
			foreach (GooglePurchase gp in purchases)
			{
				StartCoroutine(WaitAndValidatePurchase(gp, allPurchases));
			}

			if(purchases.Count == 0)
			{
				Log.Trace("STOREKIT_ANDROID: no prods for validate");
				ConsumePurchases();
			}
		}

		private IEnumerator WaitAndValidatePurchase(GooglePurchase gp, List<GooglePurchase> allPurchases)
		{
			var weof = new WaitForEndOfFrame();

			// Waits frame by frame until the network is reachable and a backend session exists.
			while(UnityEngine.Application.internetReachability == NetworkReachability.NotReachable ||
				!UserNetworkSessionController.IsSessionStarted)
			{
				yield return weof;
			}

			// An already-granted token skips the backend call but is still queued for consumption
			// below.
			if (ProvidedTool.HasProvided(gp))
			{
				yield return weof;
			}
			else
			{
				var currentCard = BankCardsInfo.Info.GetById(gp.productId);
				// Amount and currency come from the bank card; discounted cards also send their
				// base price.
				var currency = JsonObject.FromObject(new { paymentSum = currentCard.priceValue, paymentCurrency = currentCard.currencyCode });
				object paramsObj;
				if(currentCard.isDiscount)
				{
					paramsObj = new { paymentType, paymentSignature = gp.signature, paymentJSON = gp.originalJson, currency = currency, paymentBasePrice = currentCard.getNewBasePrice };
				}
				else
				{
					paramsObj = new { paymentType, paymentSignature = gp.signature, paymentJSON = gp.originalJson, currency = currency };
				}
				
				var verify = new BackEndRequest("payment.confirm", paramsObj);
				yield return verify.DoRequest();
				
				ValidateStatus status = ValidateStatus.fail;
				bool isDuplicateRequest = false;
				
				JsonObject result = null;
				ProcessStep("validating", ToString(gp));
				try
				{
					result = verify.GetCommandResult();
					if (result.Contains("pay"))
					{
						string sStatus = (string)result["pay"];
						// Parsing ignores case. An unknown value throws, is caught below and
						// leaves status as fail.
						status = (ValidateStatus) Enum.Parse(typeof (ValidateStatus), sStatus, true);
						if (status == ValidateStatus.error)
						{
							var variables = result["info"] as Dictionary<string, object>;
							if (variables != null)
								isDuplicateRequest = variables["state"] as string == "duplicate_request";
						}
					}
				}
				catch (Exception exception)
				{
					ProcessStep("validationFailed", ToString(gp));
					LogMonitor.ReportError(exception);
				}

				// Content is granted on ok. It is also granted on a duplicate_request error when
				// this device has no record of granting that token.
				if (status == ValidateStatus.ok || (isDuplicateRequest && ProvidedTool.HasProvided(gp) == false))
				{
					ValidateProductSuccess(gp);
					GoogleSkuInfo sku = productsSku.Find(s => s.productId == gp.productId);
					if (sku != null)
					{
						CBExternal.trackInAppGooglePlayPurchaseEvent(sku.title, sku.description, sku.price,
							sku.currencyCode, sku.productId, gp.developerPayload, gp.signature);
					}
				}

				switch (status)
				{
					case ValidateStatus.ok:
						ProcessStep("validationOk", ToString(gp));
						break;
					case ValidateStatus.error:
						ProcessStep("validationRemove", ToString(gp));
						break;
					case ValidateStatus.fail:
						ProcessStep("validationFailed", ToString(gp));
						break;
					default:
						break;
				}
			}

			// Every purchase is queued for consumption whatever its validation status.
			arrProductIdsForConsume.Add(gp.productId);
			allPurchases.Remove(gp);
			// The last coroutine to finish closes the batch. While paused, consumption is not
			// started here.
			if(allPurchases.Count == 0)
			{
				SceneControl.Instance.PendSave(false);
				Log.Trace("STOREKIT_ANDROID: VALIDATED ALL");

				if(pause)
				{
					Log.Trace("STOREKIT_ANDROID: Wait for reset to consume");
				}
				else
				{
					ConsumePurchases();
				}
			}
		}

		/// <summary>
		/// The token is recorded before the content is granted, so a later pass skips it. The
		/// transaction id is orderId, or else the part of purchaseToken before the first '.':
		/// "abc.def" gives "abc".
		/// </summary>
		private void ValidateProductSuccess(GooglePurchase gp)
		{
			ProcessStep("provideContent", ToString(gp));

			ProvidedTool.AddProvided(gp);
			StoreKit.ProvideContent(gp.productId);

			string backendTransactionId = gp.orderId;
			if (string.IsNullOrEmpty(backendTransactionId) &&
			    !string.IsNullOrEmpty(gp.purchaseToken))
			{
				backendTransactionId = gp.purchaseToken.Split('.')[0];
			}

			Analytics.PaymentTrack(backendTransactionId, gp.productId);
		}

		/// <summary>
		/// Shared purchase label for analytics steps and error reports.
		/// </summary>
		private static string ToString(GooglePurchase gp)
		{
			return string.Format("product({0},{1},{2})", gp.productId, gp.orderId, gp.purchaseToken);
		}

		/// <summary>
		/// Persists purchases whose content was granted, matched by purchaseToken and stored in
		/// DataVault as a JSON array of {prod, sign}.
		/// </summary>
		private static class ProvidedTool
		{
			static string ToString(GooglePurchase gp) { return StoreKitAndroid.ToString(gp); }
			public static void AddProvided(GooglePurchase gp)
			{
				ProcessStep("addProvided", ToString(gp));

				var prov = LoadProvided();
				// A token already present is ignored, so repeated grants leave one entry.
				if (!prov.Any(p => p.purchaseToken == gp.purchaseToken))
				{
					prov.Add(gp);
					SaveProvided(prov);
				}
			}

			public static void RemoveProvided(GooglePurchase gp)
			{
				var prov = LoadProvided();

				var o = prov.FindIndex(p => p.purchaseToken == gp.purchaseToken);
				if (o >= 0)
				{
					prov.RemoveAt(o);
					SaveProvided(prov);
					// Removal is reported under the same step name as adding.
					ProcessStep("addProvided", "ok " + ToString(gp));
				}
				else
				{
					ProcessStep("addProvided", "not found " + ToString(gp));
				}
			}

			public static bool HasProvided(GooglePurchase gp)
			{
				return LoadProvided().Any(p => p.purchaseToken == gp.purchaseToken);
			}

			/// <summary>
			/// An empty purchase list clears the store entirely. Otherwise entries whose token is
			/// absent are dropped, and the list is saved only if something changed. Walking
			/// backwards keeps RemoveAt from skipping items.
			/// </summary>
			public static void UpdateProvided(List<GooglePurchase> actualPurchases)
			{
				if (actualPurchases.Count == 0)
				{
					SaveProvided(null);
					return;
				}

				var provided = LoadProvided();
				bool needModify = false;

				for (int i = provided.Count - 1; i >= 0; i--)
				{
					var p = provided[i];
					bool needRemove = true;

					foreach (GooglePurchase gp in actualPurchases)
					{
						if (gp.purchaseToken == p.purchaseToken)
						{
							needRemove = false;
							break;
						}
					}

					if (needRemove)
					{
						provided.RemoveAt(i);
						needModify = true;
					}
				}

				if (needModify)
					SaveProvided(provided);
			}

			/// <summary>
			/// Returns an empty list when nothing is stored. Each entry is rebuilt from its saved
			/// purchase JSON, and originalJson and signature are restored so it can be saved again
			/// unchanged.
			/// </summary>
			private static List<GooglePurchase> LoadProvided()
			{
				string str;
				if (!DataVault.TryGetValue("androidProvided", out str))
					return new List<GooglePurchase>();

				var objs = (IList)Json.Deserialize(str);
				var purchases = new List<GooglePurchase>();

				foreach (IDictionary item in objs)
				{
					string prodJson = (string) item["prod"];
					string signature = (string) item["sign"];
					var gp = new GooglePurchase((Dictionary<string, object>)prodJson.dictionaryFromJson());
					gp.originalJson = prodJson;
					gp.signature = signature;

					purchases.Add(gp);
				}

				return purchases;
			}

			private static void SaveProvided(IList<GooglePurchase> purchases)
			{
				// Null or empty removes the key, so LoadProvided then yields an empty list.
				if (purchases == null || purchases.Count == 0)
				{
					DataVault.Remove("androidProvided");
					return;
				}

				var array = new JsonArray();

				foreach (GooglePurchase gp in purchases)
				{
					array.Add(JsonObject.FromObject(new { prod = gp.originalJson, sign = gp.signature}));
				}

				DataVault.SetValue("androidProvided", array.ToString());
			}
		}

		/// <summary>
		/// Fires the refresh or purchase callback according to the state, then returns to NONE and
		/// requests a save.
		/// </summary>
		private void AllOperationsComplete()
		{
			switch (state)
			{
				case eState.UPDATE_CARDS:
				case eState.UPDATE_CARDS_SILENT:
					delegateUpdateInventoryCompleted.Fire();
					break;
				default:
					delegateAllPurchasesSuccess.Fire();
					break;
			}

			Log.Trace("STOREKIT_ANDROID: PurchaseSuccessfullyFinished(), state=" + state);
			state = eState.NONE;
			SceneControl.Instance.PendSave(true);
		}

		private enum ValidateStatus
		{
			fail,
			ok,
			error
		}

		/// <summary>
		/// True while any flow runs; StoreKitProvider.WaitForReady polls this.
		/// </summary>
		public bool isBusy()
		{
			return state != eState.NONE;
		}

		private void billingSupportedEvent()
		{
			Log.Trace("STOREKIT_ANDROID: billing IS SUPPORTED");
			bilingIsSupported = true;
		}

		private void billingNotSupportedEvent(string error)
		{
			Log.Trace("STOREKIT_ANDROID: billing is NOT supported");
			bilingIsSupported = false;
		}
	}

public class StoreKitIOS
{
		
}
