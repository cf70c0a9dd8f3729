// The parameters of the decoration offer page (WndActionDecor): the decoration, the offer's start and the buy handler; prices are the decoration's rubies, full and half.
using System;

public class WndActionDecorParams : IActionWndParams
{
	public string buildName { get; private set; }
	public DateTime start { get; private set; }
	public Action onBuy { get; private set; }

	public WndActionDecorParams(string buildName, DateTime start, Action buy)
	{
		this.buildName = buildName;
		this.start = start;
		onBuy = buy;
	}

	public string totalPriceDisplayed { get { return BuildingData.ObjectByName(buildName).CostRealMoney.ToString(); } }
	public string discountPriceDisplayed { get { return (BuildingData.ObjectByName(buildName).CostRealMoney / 2).ToString(); } }
}
