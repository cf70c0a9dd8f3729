// The parameters of the production protection offer page (WndActionProtect): the building to protect, the buy handler and the two prices.
using System;

public class TestWndActionProduction : GUIWndActionProtect.IParams
{
	public string targetBuildingName { get; set; }
	public Action onBuy { get; set; }
	public string totalPriceDisplayed { get; set; }
	public string discountPriceDisplayed { get; set; }

	public TestWndActionProduction(string targetBuildingName, Action onBuy, string totalPriceDisplayed, string discountPriceDisplayed)
	{
		this.targetBuildingName = targetBuildingName;
		this.onBuy = onBuy;
		this.totalPriceDisplayed = totalPriceDisplayed;
		this.discountPriceDisplayed = discountPriceDisplayed;
	}
}
