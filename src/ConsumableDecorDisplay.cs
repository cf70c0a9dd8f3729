/*
 * Shows a decor bundle's total count and the ecology value of the last consumable's building; an
 * empty sequence yields x0 and question marks, as does a non-positive ecology value.
 */
using System;
using UnityEngine;

public class ConsumableDecorDisplay : BaseConsumableDisplay, IConsumableBuildDisplay
{
    public tk2dTextMesh textDecorCount;
    public tk2dTextMesh textEcoValue;


    public override Type consumableType
    {
        get { return typeof(ConsumableBuilding); }
    }

    public override void SetConsumables(System.Collections.Generic.IEnumerable<BaseConsumable> consumables)
    {
        int totalCount = 0;
        int eco = 0;

        foreach (ConsumableBuilding c in consumables)
        {
            totalCount += c.count;
            // Overwritten on each pass, so only the last building's value reaches the label.
            eco = c.GetBuildingData().Ecology;
        }

        if (textDecorCount != null)
        {
            Utilities.setText(textDecorCount, string.Format("x{0}", totalCount));
        }
        if (textEcoValue != null)
        {
            Utilities.setText(textEcoValue, (eco > 0) ? eco.ToString() : "???");
        }
    }

    public BuildingTypeEnum buildingType
    {
        get { return BuildingTypeEnum.DECOR; }
    }
}
