// The mini-event pack store (WndCardPackShop): the packs of the running mini event; a pack is paid through its bank card and the store grants it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mini-event pack store. SetData lays out one slot per pack of the event from a hidden
/// template and subscribes to each slot's buy event. Update counts down to the event's end date. A
/// purchase goes through the pack's bank card, and the window closes on success.
/// </summary>
public class GUIWndPackStore : GUIWindow
{
	public GUIWndPackStoreSlot slotTemplate;
	public float slotsSpacing = 1f;
	public tk2dTextMesh lblTimeLeft;

	readonly List<GUIWndPackStoreSlot> mSlots = new List<GUIWndPackStoreSlot>();
	MiniEvent mMiniEvent;

	public static void Show()
	{
		WindowsController.EnqueueWindow(Prefabs.WndCardPackShop, DataCore.Instance.miniEvent);
	}

	public void SetData(MiniEvent miniEvent)
	{
		mMiniEvent = miniEvent;
		// Slots from an earlier SetData are destroyed, so calling it again rebuilds the row.
		foreach (var s in mSlots)
			Destroy(s.gameObject);
		mSlots.Clear();
		// Without event data or a template, the store stays empty.
		if (miniEvent == null || miniEvent.data == null || slotTemplate == null)
			return;
		slotTemplate.gameObject.SetActive(false);
		int i = 0;
		foreach (var kv in miniEvent.data.packs)
		{
			var go = Instantiate(slotTemplate.gameObject);
			go.transform.parent = slotTemplate.transform.parent;
			// i++ places the first pack at the template's spot and each next one slotsSpacing
			// further to the right.
			go.transform.localPosition = slotTemplate.transform.localPosition + new Vector3(i++ * slotsSpacing, 0f, 0f);
			go.SetActive(true);
			var slot = go.GetComponent<GUIWndPackStoreSlot>();
			slot.SetData(kv.Key, kv.Value);
			slot.OnBuy += Buy;
			mSlots.Add(slot);
		}
	}

	void Update()
	{
		if (lblTimeLeft != null && mMiniEvent != null && mMiniEvent.data != null)
			Utilities.setText(lblTimeLeft, Utilities.timeFromInt(Mathf.Max(0, (int)(mMiniEvent.data.endDate - System.DateTime.UtcNow).TotalSeconds), Utilities.TimeFormat.HH_MM_SS));
	}

	void Buy(GUIWndPackStoreSlot slot)
	{
		// Only packs priced with a ConsumableBankCard can be bought here. Any other price kind, or
		// a card that cannot be found, shows the loading error.
		var card = slot.pack.price is ConsumableBankCard ? ((ConsumableBankCard)slot.pack.price).GetCard() : null;
		if (card == null)
		{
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
