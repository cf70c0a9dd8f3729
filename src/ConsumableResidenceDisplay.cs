/*
 * Shows a residence bundle's total count with the rent and rent period of the last consumable's
 * building; non-positive values and an empty sequence show question marks, and absent labels are
 * skipped.
 */
using System;
using UnityEngine;


public class ConsumableResidenceDisplay : BaseConsumableDisplay, IConsumableBuildDisplay
{
    public tk2dTextMesh textItemCount;
    public tk2dTextMesh textRentValue;
    public tk2dTextMesh textRentTime;


    public override Type consumableType
    {
        get { return typeof(ConsumableBuilding); }
    }


    public override void SetConsumables(System.Collections.Generic.IEnumerable<BaseConsumable> consumables)
    {
        int totalCount = 0;
        int rent = 0;
        int rentTime = 0;

        // Each element is cast to ConsumableBuilding, so other types throw here.
        foreach (ConsumableBuilding c in consumables)
        {
            totalCount += c.count;

            var data = c.GetBuildingData();
            // Rent is read from the first entry of EarnSilverProduction, so that array must have
            // at least one element.
            rent = data.EarnSilverProduction[0];
            rentTime = data.ProductionTime;
        }

        if (textItemCount != null)
        {
            Utilities.setText(textItemCount, string.Format("x{0}", totalCount));
        }
        if (textRentValue != null)
        {
            Utilities.setText(textRentValue, (rent > 0) ? rent.ToString() : "???");
        }
        if (textRentTime != null)
        {
            Utilities.setText(textRentTime, (rentTime > 0) ? Utilities.timeFromIntLetters(rentTime) : "???");
        }
    }

    public BuildingTypeEnum buildingType
    {
        get { return BuildingTypeEnum.RESIDENCE; }
    }
}
