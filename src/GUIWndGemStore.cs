// The gem stone store (WndGemStore): the day's stones of DataCore.gemStoreData in slots, with the description card of a chosen stone.
using UnityEngine;

public class GUIWndGemStore : GUIWindow
{
	public GemStoreSlot[] slots;
	public GemDescriptionCardStore descriptionCard;
	public bool forCoins;

	TileBuilding mBuilding;
	bool mStarted;

	public TileBuilding building { get { return mBuilding; } }

	public static void ShowWindow(TileBuilding building = null)
	{
		WindowsController.EnqueueWindow(Prefabs.WndGemStore, building);
	}

	public void SetData(TileBuilding building)
	{
		mBuilding = building;
	}

	// GemDescriptionCardStore sends "Start" after a purchase to redraw the slots.
	protected override void Start()
	{
		Refresh();
		if (mStarted)
			return;
		mStarted = true;
		base.Start();
	}

	void Refresh()
	{
		if (descriptionCard != null)
			descriptionCard.Close();
		if (slots == null)
			return;
		var entries = DataCore.Instance.gemStoreData;
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] == null)
				continue;
			slots[i].gameObject.SetActive(i < entries.Count);
			if (i < entries.Count)
				slots[i].SetData(entries[i], forCoins);
		}
	}

	public Vector3 GetIconPosition(int index)
	{
		if (slots != null && index >= 0 && index < slots.Length && slots[index] != null)
			return slots[index].transform.position;
		return transform.position;
	}

	public void ShowStoneInfo(DataCore.GemStoreEntry entry)
	{
		if (descriptionCard == null)
			return;
		descriptionCard.gameObject.SetActive(true);
		descriptionCard.SetData(entry, forCoins);
	}
}
