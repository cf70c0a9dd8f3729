/*
 * Posts the "build" card for a finished production building on VKontakte and puts the building's
 * localized name into the message.
 */
using System.Collections.Generic;
using UnityEngine;

public class VK_ProductionBuildingCompleteActivity : VK_SocialActivity
{
    /// <summary>
    /// Kept so OnPrePost can build the localization key.
    /// </summary>
    private string buildingId;

    public override void StartActivity(Dictionary<string, string> parameters)
    {
        buildingId = parameters["building"];
        StartSocialCardPost("build", buildingId);
    }

    protected override void OnPrePost(Dictionary<string, string> vkontakteParams)
    {
        base.OnPrePost(vkontakteParams);
        // Every "[building]" becomes the text under "build_<id>_name".
        vkontakteParams["message"] = vkontakteParams["message"].Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
