/*
 * Wheel-of-fortune shop panel. On Start it hides every card; if a network is reachable, it waits
 * up to 15 seconds for StoreKit to refresh card data, then fills up to three cards with spin
 * packs. Buy takes a card's product id and pays either through StoreKit with real money or through
 * a backend call with rubies; a short ruby balance opens the ruby bank instead. A single mini
 * loading animation marks a pending purchase and blocks further buys until a success or failure
 * handler clears it.
 */
using System.Linq;
using UnityEngine;
using ALNOMEX;

public class GUIWOFBankPanel : MonoBehaviour
{
	public GUIWOFBankCard[] bankCards;
	public GUIWndWOF wOFWindow;
	public GameObject loading;

	/// <summary>
	/// The spin count is read from and written to DataVault under WOF_SPINS_COUNT instead of a
	/// field, and defaults to 0 when absent.
	/// </summary>
	public int rotationsCount
	{
		get { return DataVault.GetInt32("WOF_SPINS_COUNT", 0); }
		set { DataVault.SetValue("WOF_SPINS_COUNT", value); }
	}

	/// <summary>
	/// A reply without a wheel_spins key leaves the stored count untouched instead of zeroing it.
	/// </summary>
	public void UpdateRotationCount(ALNOMEX.JsonObject json)
	{
		if (json.Contains("wheel_spins"))
			rotationsCount = json.GetInt("wheel_spins", 0);
	}

	MiniLoadingAnimation mMiniLoading;

	/// <summary>
	/// The setter deactivates the previous animation before activating the new one; null just
	/// clears it. A non-null value is what Buy treats as a purchase in progress.
	/// </summary>
	MiniLoadingAnimation miniLoading
	{
		get { return mMiniLoading; }
		set
		{
			if (mMiniLoading != null)
			{
				mMiniLoading.active = false;
			}
			mMiniLoading = value;
			if (mMiniLoading != null)
			{
				mMiniLoading.active = true;
			}
		}
	}

	void Start()
	{
		foreach (GUIWOFBankCard card in bankCards)
			card.gameObject.SetActive(false);

		if (Application.internetReachability == NetworkReachability.NotReachable)
			return;

		CancelAction waitSessionCancel = null;
		CancelAction waitStoreKitCancel = null;
		WaitingOperation wo = new WaitingOperation(15.0f, () =>
		{
			ALNOMEX.Log.Write("Info", "WOFBANK: wait for StoreKit.Instance.UpdateCardsData cancelled");
			WindowsController.Instance.CloseAllWindows();
			waitSessionCancel.Fire();
			waitStoreKitCancel.Fire();
			this.loading.SetActive(false);
		});

		loading.SetActive(true);
		// Registering the wait in the window's cbunch ties its cancellation to the window.
		wOFWindow.cbunch.Add((ICancelable)wo);
		wo.RunNext(() =>
		{
			wo.RunNext(() =>
			{
				ALNOMEX.Log.Write("Info", "WOFBANK: start StoreKit.Instance.UpdateCardsData");
				// Success hides the loading indicator and builds the page. Failure only finishes
				// the wait, so the cards stay hidden.
				ALNOMEX.IAsyncCallback cb = wOFWindow.cbunch.Add(() =>
				{
					wo.Finish();
					loading.SetActive(false);
					BuildPage();
				}, () => wo.Finish());

				StoreKit.Instance.UpdateCardsData(cb.Succeed, cb.Fail);
			});
		});
	}

	void BuildPage()
	{
		int cardIdx = 0;

		var cards = BankCardsInfo.Info.cards;

		// Slots 1 and 2 are replaced by fresh copies of slot 0 at the old slots' parent and
		// position, so all three cards share slot 0's setup.
		bankCards[1] = CopyAndReplaceGameObject(bankCards[1].gameObject, bankCards[0].gameObject).GetComponent<GUIWOFBankCard>();
		bankCards[2] = CopyAndReplaceGameObject(bankCards[2].gameObject, bankCards[0].gameObject).GetComponent<GUIWOFBankCard>();

		// Spin packs are taken in list order and other currency types are skipped; with four spin
		// packs the fourth is never shown.
		foreach (BankCardData card in cards)
		{
			if (card.productType == CurrencyType.CURRENCY_SPINS)
			{
				bankCards[cardIdx].gameObject.SetActive(true);
				bankCards[cardIdx].SetData(card);
				++cardIdx;

				if (cardIdx > 2)
					break;
			}
		}

		wOFWindow.alignObjectGroups();
	}
	
	/// <summary>
	/// Instantiates source in place of dest with the same parent and world position, destroys the
	/// old object and activates the copy.
	/// </summary>
	GameObject CopyAndReplaceGameObject(GameObject dest, GameObject source)
	{
		GameObject _dest = dest;

		dest = GameObject.Instantiate(source);

		dest.transform.parent = _dest.transform.parent;
		dest.transform.position = _dest.transform.position;

		Destroy(_dest);

		dest.gameObject.SetActive(true);

		return dest;
	}

	/// <summary>
	/// Ignored while another purchase holds miniLoading, or when StoreKit has no card for the id.
	/// </summary>
	void Buy(string productId)
	{
		if (miniLoading != null)
			return;

		BankCardData card = StoreKit.Instance.GetCardByProductId(productId);
		if (card == null)
			return;

		// Finds the card UI by the productId that GUIWOFBankCard.SetData stored.
		GUIWOFBankCard wofCard = bankCards.First(c => c.productId == productId);

		Analytics.BankCardClick(card.productType, card.totalValue, productId);

		if (card.typePay == eTypePay.PAY_REAL)
		{
			ALNOMEX.IAsyncCallback cb = wOFWindow.cbunch.Add(() =>
			{
				ALNOMEX.Log.Write("Info", "GUIWOFBankPanel: Purchase completed");
			}, PurchaseFailed);
			// Cancelling the loading overlay cancels this callback; success here only logs.
			WindowsController.ShowLoading(true, cb.Cancel);
			miniLoading = wofCard.miniloading;
			StoreKit.Instance.Purchase(productId, cb.Succeed, cb.Fail);
		}
		else
		{
			WindowsController.ShowLoading(true);
			// The ruby balance is checked locally first; if it is too low the overlay is hidden
			// and the ruby bank opens instead.
			if (DataCore.Instance.rubies >= card.price)
			{
				miniLoading = wofCard.miniloading;
                BackEndRequest.CallWithSession("wheelFortune.buySpins", new { wheelSpins = card.totalValue, rubies = card.price }, (json) =>
                {
                    // Only after the server confirms are rubies deducted locally, the spin count
                    // taken from the reply and the profile requested again.
                    DataCore.UseRubies((int) card.price, true);
                    rotationsCount = json.GetInt("wheel_spins", 0);
                    Analytics.WOFTrackBuySpin();
                    PurchaseSuccess();
                    UserProfile.Request(profile => { }, null, false);
                }, (a) => PurchaseFailed());
            }
			else
			{
				WindowsController.ShowLoading(false);
				GUIWndBank.ShowBank(CurrencyType.CURRENCY_RUBIES, true);
			}
		}
	}

	/// <summary>
	/// Invalidates the cached profile before requesting it, so the spin count comes from a fresh
	/// profile; a failed request shows a loading error.
	/// </summary>
	public void OnPurchaseSuccess()
	{
		ALNOMEX.Log.Write("Info", "GUIWOFBankPanel: UserProfile.Invalidate()");
		UserProfile.Invalidate();
		ALNOMEX.IAsyncCallback<UserProfile> cb = this.wOFWindow.cbunch.Add<UserProfile>(profile =>
		{
			this.rotationsCount = profile.wheel_spins;
			this.PurchaseSuccess();
		}, ProfileFailed);
		UserProfile.Request(cb.Succeed, cb.Fail);
	}

	/// <summary>
	/// The failure and success handlers all clear miniLoading and the overlay, which lets Buy run
	/// again.
	/// </summary>
	void PurchaseFailed()
	{
		miniLoading = null;
		WindowsController.ShowLoading(false);
		GUIErrorPopup.Show("unable_purchase", GUIWndSupport.SupportType.FINANCIAL);
	}

	void ProfileFailed()
	{
		miniLoading = null;
		WindowsController.ShowLoading(false);
		GUIErrorPopup.ShowLoadingError();
	}

	void PurchaseSuccess()
	{
		miniLoading = null;
		WindowsController.ShowLoading(false);
		wOFWindow.UpdateWindow();
	}
}
