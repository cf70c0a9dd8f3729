#region Using Statements
using UnityEngine;
#endregion

/// <summary>
/// 	The source for where the currency came from.
/// </summary>
public enum CurrencySource
{
	/// <summary>
	/// Values are implicit from 0, so inserting anywhere but the end renumbers the later members.
	/// </summary>
	REWARD,
	BOUGHT,
	FREE,
	COLLECT_RENT,
	SELL_PRODUCTION,
	SELL_HOUSE,
	NONE
}
