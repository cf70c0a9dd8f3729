// The decoration offer page of the actions roundabout (prefab "WndActionDecor"): the decoration at half its rubies for the 15 minutes of the offer.
using System;
using UnityEngine;

/// <summary>
/// A timed decoration offer page. SetData fills the name, both prices and the buy action from
/// WndActionDecorParams. Update counts down the offer minutes from the params' start time and
/// closes the page when they run out.
/// </summary>
public class GUIWndActionDecor : ActionsRoundaboutItem
{
	const int OFFER_MINUTES = 15;

	public tk2dTextMesh lblName;
	public tk2dTextMesh lblPrice;
	public tk2dTextMesh lblOldPrice;
	public tk2dTextMesh lblTimer;
	public SpriteButton btnBuy;

	WndActionDecorParams mParams;

	public override void SetData(object param)
	{
		mParams = param as WndActionDecorParams;
		// With a parameter of any other type nothing is filled, and Update stays idle.
		if (mParams == null)
			return;
		if (lblName != null)
			Utilities.setText(lblName, BuildingData.ObjectByName(mParams.buildName).localizedName);
		if (lblPrice != null)
			Utilities.setText(lblPrice, mParams.discountPriceDisplayed);
		if (lblOldPrice != null)
			Utilities.setText(lblOldPrice, mParams.totalPriceDisplayed);
		if (btnBuy != null)
			btnBuy.onRelease = Buy;
	}

	void Update()
	{
		if (mParams == null)
			return;
		// Remaining time is start plus 15 minutes minus now. With a start at 10:00 and now at
		// 10:14:30, 30 seconds are left and the label shows them in MM_SS form.
		var left = mParams.start.AddMinutes(OFFER_MINUTES) - DateTime.Now;
		if (lblTimer != null)
			Utilities.setText(lblTimer, Utilities.timeFromInt(Mathf.Max(0, (int)left.TotalSeconds), Utilities.TimeFormat.MM_SS));
		// Once the time has passed, the label shows 0 and the page closes itself.
		if (left <= TimeSpan.Zero)
			OnCloseBtn();
	}

	void Buy()
	{
		// Buying is left entirely to the params' onBuy action.
		if (mParams != null)
			mParams.onBuy.Fire();
	}
}
