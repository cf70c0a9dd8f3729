// The game's HUD icon of the holiday shop: it shows the time to the event's end and the plus mark while holiday money can be bought; a tap opens the shop.
using System;
using UnityEngine;

public class GUIEventShopIcon : MonoBehaviour
{
	public tk2dTextMesh lblTime;
	public GameObject plusMarker;

	void Start()
	{
		HolidayEvent_StateChanged();
	}

	public void HolidayEvent_StateChanged()
	{
		if (plusMarker != null)
			plusMarker.SetActive(HolidayEvent.canBuyCurrency);
		Update();
	}

	void Update()
	{
		if (lblTime == null)
			return;
		TimeSpan left = HolidayEvent.EventEndTime - DateTime.Now;
		Utilities.setText(lblTime, Utilities.timeFromInt(Mathf.Max(0, (int)left.TotalSeconds), Utilities.TimeFormat.Days_Hours | Utilities.TimeFormat.HH_MM_SS));
	}

	void OnPress()
	{
		WindowsController.EnqueueWindow(Prefabs.WndEventShop);
	}
}
