/*
 * Offers a territory at a discount. ActionTerritoryParams carries the target index, the price and
 * the buy callback into GUIWndActionTerritory. That item shows the discounted price on its button
 * and a full price marked with a red line, and stops the territory promo when it is destroyed.
 */
using System;
using UnityEngine;

public class ActionTerritoryParams : GUIWndActionTerritory.IParams, IActionWndParams
{
	public int targetTerritoryIndex { get; set; }

	public string totalPriceDisplayed => string.Empty;

	public string discountPriceDisplayed { get; set; }

	public Action onBuy { get; set; }

	public ActionTerritoryParams(int index, string priceDisplayed, Action onBuy)
	{
		targetTerritoryIndex = index;
		discountPriceDisplayed = priceDisplayed;
		this.onBuy = onBuy;
	}
}
public class GUIWndActionTerritory : ActionsRoundaboutItem
{
	public new interface IParams : IActionWndParams
	{
		int targetTerritoryIndex { get; }
	}

	public tk2dTextMesh lblBtnBuy;

	public tk2dTextMesh lblTotalPrice;

	public GameObject redLine;

	private Action onBuy;

	public override void SetData(object param)
	{
		IParams @params = param as IParams;
		isMomental = true;
		onBuy = @params.onBuy;
		string text = GUIWndBankCard.fixupPriceString(@params.discountPriceDisplayed);
		Utilities.setText(lblBtnBuy, Localize.Text("Buy for") + " " + text);
		// The full price is shown as 2.5 times the discounted one, so "$2" becomes 5, after the
		// fixed "50 (" prefix.
		Utilities.setText(lblTotalPrice, "50 ( " + ActionsRoundaboutItem.makePriceString(ActionsRoundaboutItem.GetPriceValue(text) * 2.5f, text) + " )");
		Timer.WaitForEndOfFrame(delegate
		{
			// Puts the red line at the label's position shifted left by half its rendered width,
			// i.e. at the left edge if the label is centred.
			redLine.transform.localPosition = lblTotalPrice.transform.localPosition + new Vector3((0f - lblTotalPrice.GetComponent<Renderer>().bounds.size.x) / 2f, 0f, -0.01f);
		});
	}

	private void BuyBtnPressed()
	{
		onBuy.Fire();
	}

	protected override void MomentalActionClosed()
	{
		base.MomentalActionClosed();
		Analytics.ActionTerritoryClosed();
	}

	private void OnDestroy()
	{
		DataCore.Instance.promos.territory.Stop();
	}
}
