// The prize window (WndMoneyToUser): shows coins or rubies won and gives them to the player when taken or closed.
using System;
using UnityEngine;

public class GUIWndMoneyToUser : GUIWindow
{
	public tk2dTextMesh lblAmount;
	public GameObject coinsIcon;
	public GameObject rubiesIcon;
	public GameObject holidayIcon;

	Price mPrice;
	bool mTaken;

	public static void Show(Price price, Action onComplete)
	{
		// Over the window that gives the prize (the UFO's bays, the laboratory's rooms), which stays open.
		WindowsController.EnqueueWindow(Prefabs.WndMoneyToUser, price, true, w => onComplete.Fire());
	}

	public void SetData(Price price)
	{
		mPrice = price;
		if (lblAmount != null) Utilities.setText(lblAmount, price.amount);
		if (coinsIcon != null) coinsIcon.SetActive(price.IsCoins());
		if (rubiesIcon != null) rubiesIcon.SetActive(price.IsRubies());
		if (holidayIcon != null) holidayIcon.SetActive(price.IsHoliday());
		OnBeforeWindowClosed += w => Take();
	}

	// Price throws on a second give, so the window gives once, on take or on close.
	public void Take()
	{
		if (mPrice == null || mTaken)
			return;
		mTaken = true;
		mPrice.GiveMoneyToPlayer();
	}

	void TakeAndClose()
	{
		Take();
		CloseSelf();
	}
}
