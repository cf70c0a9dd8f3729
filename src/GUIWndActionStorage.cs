/*
 * Fills a roundabout item for a storage expansion offer from WindowParameters. It shows the cell
 * count, the ruby cost, the discounted price, and a full price derived from them, with a red line
 * between the two totals. The item is marked momental and records that the storage promo was
 * shown. The buy action is handed to the onBuy callback supplied by the caller.
 */
using System;
using UnityEngine;

public class GUIWndActionStorage : ActionsRoundaboutItem
{
	public class WindowParameters : IActionWndParams
	{
		public int addCells;

		public int rubiesCost;

		public Action onBuy { get; set; }

		public string totalPriceDisplayed => string.Empty;

		public string discountPriceDisplayed { get; set; }

		public WindowParameters(Action onBuy, string discountPriceDisplayed, int addCells, int rubiesCost)
		{
			this.onBuy = onBuy;
			this.discountPriceDisplayed = discountPriceDisplayed;
			this.addCells = addCells;
			this.rubiesCost = rubiesCost;
		}
	}

	/// <summary>
	/// Rate that turns rubiesCost into a discount; a cost of exactly this value gives a discount of
	/// zero.
	/// </summary>
	private const float RUBIES_PER_DOLLAR = 20f;

	public tk2dTextMesh lblAddCells;

	public tk2dTextMesh lblTotalRubies;

	public tk2dTextMesh lblTotalPrice;

	public tk2dTextMesh lblPrice;

	public tk2dTextMesh lblDiscount;

	public GameObject redLine;

	private Action onBuy;

	public override void SetData(object param)
	{
		WindowParameters windowParameters = param as WindowParameters;
		isMomental = true;
		onBuy = windowParameters.onBuy;
		if (lblAddCells != null)
		{
			Utilities.setText(lblAddCells, "+" + windowParameters.addCells);
		}
		Utilities.setText(lblTotalRubies, windowParameters.rubiesCost.ToString());
		Utilities.setText(lblPrice, Localize.Text("Buy for") + " " + windowParameters.discountPriceDisplayed);
		// With rubiesCost 40, this gives 20 / 40 - 1 = -0.5, shown as -50%. A rubiesCost of 20
		// gives 0.
		float discount = RUBIES_PER_DOLLAR / (float)windowParameters.rubiesCost - 1f;
		Utilities.setText(lblDiscount, discount.ToString("P0"));
		// The full price undoes the discount: a discounted "$2" divided by (1 + -0.5) gives 4,
		// which is formatted through makePriceString.
		Utilities.setText(lblTotalPrice, "( " + ActionsRoundaboutItem.makePriceString(ActionsRoundaboutItem.GetPriceValue(windowParameters.discountPriceDisplayed) / (1f + discount), windowParameters.discountPriceDisplayed) + " )");
		DataCore.Instance.promos.storage.isShown = true;
		DataCore.Instance.promos.storage.isFullShownTimes = 0;
		Timer.WaitForEndOfFrame(delegate
		{
			// Placed after the frame ends, midway between the rubies label and the total price
			// label and slightly in front of them.
			redLine.transform.localPosition = (lblTotalRubies.transform.localPosition + lblTotalPrice.transform.localPosition) / 2f + new Vector3(0f, 0f, -0.01f);
		});
		Analytics.ActionStorageShown(windowParameters.addCells, windowParameters.rubiesCost);
	}

	private void Buy()
	{
		onBuy.Fire();
	}

	protected override void MomentalActionClosed()
	{
		base.MomentalActionClosed();
		Analytics.ActionStorageClosed();
	}
}
