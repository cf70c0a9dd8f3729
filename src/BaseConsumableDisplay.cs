/*
 * Base for consumable displays: each subclass names the one runtime type it handles, and Displayed
 * returns a new list with only consumables of exactly that type.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public abstract class BaseConsumableDisplay : MonoBehaviour, IConsumableDisplay
{
    public abstract Type consumableType { get; }

    public abstract void SetConsumables(IEnumerable<BaseConsumable> consumables);

    public virtual IEnumerable<BaseConsumable> Displayed(IEnumerable<BaseConsumable> consumables)
    {
        List<BaseConsumable> temp = new List<BaseConsumable>(consumables);
        temp.RemoveAll(bc => bc.GetType() != this.consumableType);
        return temp;
    }
}
