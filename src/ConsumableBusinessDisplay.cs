/*
 * Shows a business-building bundle: the sum of all counts, plus the happiness profit and its time
 * taken from the last consumable's building data. Absent labels are skipped, and zero or negative
 * values, or an empty sequence, show question marks.
 */
using System;
using UnityEngine;


public class ConsumableBusinessDisplay : BaseConsumableDisplay, IConsumableBuildDisplay
{
    public tk2dTextMesh textItemCount;
    public tk2dTextMesh textHappinessValue;
    public tk2dTextMesh textHappinessTime;


    public override Type consumableType
    {
        get { return typeof(ConsumableBuilding); }
    }

    public override void SetConsumables(System.Collections.Generic.IEnumerable<BaseConsumable> consumables)
    {
        int totalCount = 0;
        int happines = 0;
        int happinesTime = 0;

        // The foreach casts each element to ConsumableBuilding, so the input must hold only that
        // type, as Displayed filters to.
        foreach (ConsumableBuilding c in consumables)
        {
            totalCount += c.count;

            var data = c.GetBuildingData();
            happines = data.HappinessProfit;
            happinesTime = data.HappinessTimeProfit;
        }

        if (textItemCount != null)
        {
            Utilities.setText(textItemCount, string.Format("x{0}", totalCount));
        }
        if (textHappinessValue != null)
        {
            Utilities.setText(textHappinessValue, (happines > 0) ? happines.ToString() : "???");
        }
        if (textHappinessTime != null)
        {
            Utilities.setText(textHappinessTime, (happinesTime > 0) ? Utilities.timeFromIntLetters(happinesTime) : "???");
        }
    }

    public BuildingTypeEnum buildingType
    {
        get { return BuildingTypeEnum.BUSINESS; }
    }
}
