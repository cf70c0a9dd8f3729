/*
 * Posts a VKontakte card for a finished building, picking the card type from its build data, then
 * puts the building's localized name into the message.
 */
using System.Collections.Generic;
using UnityEngine;

public class VK_NewBuildingCompleteActivity : VK_SocialActivity
{
    /// <summary>
    /// Set in StartActivity and read later in OnPrePost, after the card arrives.
    /// </summary>
    private string buildingId;

    public override void StartActivity(Dictionary<string, string> parameters)
    {
        buildingId = parameters["building"];
        BuildingData building = DataCore.Instance.buildData[buildingId];
        // Only decor with zero holiday-money cost gets "decoration"; decor priced in holiday money
        // gets "build1time".
        if (building.BuildType == BuildingTypeEnum.DECOR && building.CostHolidayMoney == 0)
        {
            StartSocialCardPost("decoration", buildingId);
        }
        else
        {
            StartSocialCardPost("build1time", buildingId);
        }
    }

    protected override void OnPrePost(Dictionary<string, string> vkontakteParams)
    {
        base.OnPrePost(vkontakteParams);
        // Replaces every "[building]" with the text under "build_<id>_name".
        vkontakteParams["message"] = vkontakteParams["message"].Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
