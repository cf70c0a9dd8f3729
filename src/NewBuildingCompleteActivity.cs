using System;
using System.Collections.Generic;

/// <summary>
/// Chooses between the decoration card and the generic built card, then inserts the building name.
/// </summary>
public class NewBuildingCompleteActivity : BaseSocialActivity
{
    private string buildingId;
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        buildingId = parameters["building"];
        // Throws KeyNotFoundException if buildData has no entry for the id.
        var buildData = DataCore.Instance.buildData[buildingId];

        // Only DECOR buildings whose CostHolidayMoney is zero get the "decoration" card;
        // everything else uses "build1time".
        if (buildData.BuildType == BuildingTypeEnum.DECOR && buildData.CostHolidayMoney == 0)
            StartSocialCardPost("decoration", buildingId);
        else
            StartSocialCardPost("build1time", buildingId);
    }

    /// <summary>
    /// Replaces "[building]" with the localized name from "build_&lt;id&gt;_name".
    /// </summary>
    protected override void OnPrePost(SocialCard card)
    {
        card.Description = card.Description.Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
