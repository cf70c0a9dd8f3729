/*
 * Shows the amount of one resource picked in the inspector: consumableType maps resourceType to
 * its consumable class, and SetConsumables writes the count of the first consumable it receives.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ConsumableResourceCountDisplay : BaseConsumableDisplay
{
    public enum ResourceTypes
    {
        money,
        rubies,
        wheel_spins,
        holiday_money
    }

    public tk2dTextMesh textCount;

    public ResourceTypes resourceType = ResourceTypes.money;

    public override Type consumableType
    {
        get
        {
            switch (resourceType)
            {
                case ResourceTypes.money:
                    return typeof(ConsumableMoney);
                case ResourceTypes.rubies:
                    return typeof(ConsumableRubies);
                case ResourceTypes.wheel_spins:
                    return typeof(ConsumableWheelSpin);
                case ResourceTypes.holiday_money:
                    return typeof(ConsumableHolidayMoney);
                default:
                    // Reached only by a value outside the four named members, such as an integer
                    // cast into the enum.
                    throw new NotImplementedException(resourceType.ToString());
            }
        }
    }
    
    public override void SetConsumables(IEnumerable<BaseConsumable> consumables)
    {
        if (textCount != null)
        {
            // Only the first consumable is shown before the loop breaks; an empty sequence leaves
            // the text as it was.
            foreach (BaseConsumable c in consumables)
            {
                Utilities.setText(textCount, c.count.ToString());
                break;
            }
        }
    }
}
