// The wheel of fortune prize window (WndWOFPrize): shows the items of the sector the wheel stopped on and gives them to the player.
using UnityEngine;

public class GUIWndWOFPrize : GUIWindow
{
	public struct WOFPrizeData
	{
		public iWOFSectorData sData;
		public bool free;
	}

	public tk2dTextMesh lblPrize;
	public GameObject freeMarker;

	WOFPrizeData mData;
	bool mGiven;

	public void SetData(WOFPrizeData data)
	{
		mData = data;
		if (freeMarker != null)
			freeMarker.SetActive(data.free);
		if (lblPrize != null && data.sData != null)
		{
			var text = new System.Text.StringBuilder();
			foreach (var item in data.sData.items)
				text.Append(text.Length > 0 ? ", " : string.Empty).Append(item.count).Append(' ').Append(string.IsNullOrEmpty(item.id) ? item.type.ToString() : item.id);
			Utilities.setText(lblPrize, text.ToString());
		}
		OnBeforeWindowClosed += w => GivePrize();
	}

	// Given once, on take or on close: resources carry their own consumable, the rest are made from the item's kind, id and count.
	public void GivePrize()
	{
		if (mGiven || mData.sData == null)
			return;
		mGiven = true;
		foreach (var item in mData.sData.items)
		{
			if (item.resource != null)
				DataCore.Consume(item.resource);
			else if (BaseConsumable.ToType(item.type) != BaseConsumable.Types.Unknown)
				DataCore.Consume(new Consumable(BaseConsumable.ToType(item.type), item.id, item.count));
		}
	}

	void TakePrize()
	{
		GivePrize();
		CloseSelf();
	}
}
