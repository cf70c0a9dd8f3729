// The bank window: the store's currency cards (BankCardsInfo) of one currency, bought through StoreKit; the store grants a paid purchase itself.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The bank window. It shows the active, real-money cards of one currency, sorted by value and laid
/// out as copies of a template. When the card list has not arrived yet, it asks the store for it
/// and rebuilds itself once it is there. A press on a card starts a store purchase, and
/// purchaseInProgress blocks any second purchase until the first one succeeds or fails.
/// </summary>
public class GUIWndBank : GUIWindow
{
	public GUIWndBankCard cardTemplate;
	public Transform cardsRoot;
	public float cardsSpacing = 1f;
	public GameObject tabCoinsActive;
	public GameObject tabRubiesActive;
	public GameObject actionMarker;

	readonly List<GUIWndBankCard> mCards = new List<GUIWndBankCard>();
	CurrencyType mCurrency = CurrencyType.CURRENCY_RUBIES;

	public CurrencyType currency { get { return mCurrency; } }
	public bool purchaseInProgress { get; private set; }
	public bool lastPurchaseFailed { get; private set; }

	public static void ShowBank(CurrencyType currency = CurrencyType.CURRENCY_RUBIES, bool urgent = false)
	{
		// The currency and the urgent flag go to the window queue along with the prefab.
		WindowsController.EnqueueWindow(Prefabs.WndBank, currency, urgent);
	}

	public void SetData(CurrencyType currency)
	{
		// Any value other than coins shows the rubies tab.
		ShowCurrency(currency == CurrencyType.CURRENCY_COINS ? CurrencyType.CURRENCY_COINS : CurrencyType.CURRENCY_RUBIES);
	}

	void ShowCoins() { ShowCurrency(CurrencyType.CURRENCY_COINS); }
	void ShowRubies() { ShowCurrency(CurrencyType.CURRENCY_RUBIES); }

	public void ShowCurrency(CurrencyType currency)
	{
		mCurrency = currency;
		if (tabCoinsActive != null) tabCoinsActive.SetActive(currency == CurrencyType.CURRENCY_COINS);
		if (tabRubiesActive != null) tabRubiesActive.SetActive(currency == CurrencyType.CURRENCY_RUBIES);
		if (actionMarker != null) actionMarker.SetActive(StoreKit.bankActionPresent);

		// The cards of the last call are destroyed each time, so switching tabs rebuilds the row.
		foreach (var c in mCards)
			Destroy(c.gameObject);
		mCards.Clear();

		if (BankCardsInfo.Info == null)
		{
			// The cards come from the server; the window fills itself once they arrive.
			StoreKit.Instance.UpdateCardsData(() => { if (this != null) ShowCurrency(mCurrency); });
			return;
		}
		if (cardTemplate == null)
			return;

		// Only active cards of this currency paid with real money are shown, in ascending order of
		// total value.
		var cards = BankCardsInfo.Info.cardsArray.Where(c => c.active && c.productType == currency && c.typePay == eTypePay.PAY_REAL)
			.OrderBy(c => c.totalValue).ToArray();
		cardTemplate.gameObject.SetActive(false);
		for (int i = 0; i < cards.Length; i++)
		{
			var go = Instantiate(cardTemplate.gameObject);
			// Without a cardsRoot, the copies share the template's parent.
			go.transform.parent = cardsRoot != null ? cardsRoot : cardTemplate.transform.parent;
			// Each card sits i × cardsSpacing to the right of the template. With a spacing of 1,
			// the third card is 2 units over.
			go.transform.localPosition = cardTemplate.transform.localPosition + new Vector3(i * cardsSpacing, 0f, 0f);
			go.SetActive(true);
			var card = go.GetComponent<GUIWndBankCard>();
			card.SetData(cards[i]);
			card.OnBuy += Buy;
			mCards.Add(card);
		}
	}

	public IList<GUIWndBankCard> cards { get { return mCards; } }

	public void Buy(GUIWndBankCard card)
	{
		// A second press while a purchase is running is ignored.
		if (purchaseInProgress)
			return;
		purchaseInProgress = true;
		lastPurchaseFailed = false;
		WindowsController.ShowLoading(true);
		StoreKit.Instance.Purchase(card.card.productID, () =>
		{
			purchaseInProgress = false;
			// On success only the loading state is cleared.
			WindowsController.ShowLoading(false);
		}, () =>
		{
			purchaseInProgress = false;
			// On failure the flag is raised and the purchase error popup with the financial
			// support type is shown.
			lastPurchaseFailed = true;
			WindowsController.ShowLoading(false);
			GUIErrorPopup.Show("unable_purchase", GUIWndSupport.SupportType.FINANCIAL);
		});
	}
}
