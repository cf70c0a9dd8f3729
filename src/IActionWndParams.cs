/*
 * Parameters for an action purchase window: the buy callback plus the full and discounted price
 * strings shown to the player.
 */
using System;

public interface IActionWndParams
{
	Action onBuy { get; }

	string totalPriceDisplayed { get; }
	string discountPriceDisplayed { get; }
}
