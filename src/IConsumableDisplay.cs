/*
 * Contract for a view that shows consumables of one runtime Type. SetConsumables gives it a set to
 * show. Displayed takes a set and returns a sequence of consumables.
 */
using System;
using System.Collections.Generic;

interface IConsumableDisplay
{
	Type consumableType { get; }

	void SetConsumables(IEnumerable<BaseConsumable> consumables);
	IEnumerable<BaseConsumable> Displayed(IEnumerable<BaseConsumable> consumables);
}
