// The holiday event shop (WndEventShop): the event's decorations (HolidayEvent.shopItems), bought for holiday money or, where a bank card is named, for real money.
using UnityEngine;

/// <summary>
/// The holiday event shop. Start fills one slot per item of HolidayEvent.shopItems, and Update
/// counts down to the event's end. Slots call back with their index: BuyForHolidayMoney charges the
/// decoration's holiday-money cost and puts it in storage, and BuyForRealMoney finds the item's
/// bank card and runs a store purchase.
/// </summary>
public class GUIWndHolidayShop : GUIWindow
{
	/// <summary>
	/// One shop entry. bankCardID is matched against the cards' short product ids.
	/// </summary>
	public class SlotData
	{
		public string decorName;
		public string bankCardID;
		public string pictureURL;

		public SlotData(string decorName, string bankCardID, string pictureURL)
		{
			this.decorName = decorName;
			this.bankCardID = bankCardID;
			this.pictureURL = pictureURL;
		}
	}

	public HolidayShopSlot[] slots;
	public tk2dTextMesh lblTimeLeft;

	/// <summary>
	/// True while the ground layer has a half-opened territory, that is, when its id is above 0.
	/// </summary>
	public bool territoryBonusAvailable { get { return Render.Getlayer_Ground().halfOpenedTerritoryID > 0; } }

	// The shop takes no parameter: it shows the running event's items when it opens.
	protected override void Start()
	{
		FillSlots();
		base.Start();
	}

	void FillSlots()
	{
		var items = HolidayEvent.shopItems;
		if (slots == null)
			return;
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] == null)
				continue;
			// Slots beyond the item count are hidden. With 4 slots and 3 items, the fourth slot is
			// switched off.
			slots[i].gameObject.SetActive(i < items.Length);
			if (i < items.Length)
			{
				// The window reference lets the slot call the buy methods back with its index i.
				slots[i].window = this;
				slots[i].SetData(items[i], i);
			}
		}
	}

	void Update()
	{
		// Counts down to HolidayEvent.EventEndTime against local time and stops at 0 once the
		// event is over.
		if (lblTimeLeft != null)
			Utilities.setText(lblTimeLeft, Utilities.timeFromInt(Mathf.Max(0, (int)(HolidayEvent.EventEndTime - System.DateTime.Now).TotalSeconds), Utilities.TimeFormat.HH_MM_SS));
	}

	public void BuyForHolidayMoney(int index)
	{
		var data = BuildingData.ObjectByName(HolidayEvent.shopItems[index].decorName);
		var price = new Price(MoneyType.HOLIDAY, data.CostHolidayMoney);
		// When the player is short, an urgent not-enough-money window opens with the missing
		// amount, and nothing is charged.
		if (!price.CanBeApplied())
		{
			WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.HOLIDAY, price.GetDeficit()), true);
			return;
		}
		// The decoration goes to storage, and the shop closes, only when the charge actually went
		// through.
		if (price.Apply())
		{
			DataCore.AddBuildingToStorage(data.Name, 1);
			CloseSelf();
		}
	}

	public void BuyForRealMoney(int index)
	{
		string cardId = HolidayEvent.shopItems[index].bankCardID;
		BankCardData card = null;
		// The card list is searched only after it has loaded. If several cards share the short id,
		// the last one wins.
		if (BankCardsInfo.Info != null)
			foreach (var c in StoreKit.cards)
				if (c.productIDShort == cardId)
					card = c;
		if (card == null)
		{
			// A missing card list or an unknown id shows the loading error instead of a purchase.
			GUIErrorPopup.ShowLoadingError();
			return;
		}
		WindowsController.ShowLoading(true);
		StoreKit.Instance.Purchase(card.productID, () =>
		{
			WindowsController.ShowLoading(false);
			CloseSelf();
		}, () =>
		{
			WindowsController.ShowLoading(false);
			GUIErrorPopup.Show("unable_purchase", GUIWndSupport.SupportType.FINANCIAL);
		});
	}
}
