/*
 * Posts the "build" card for a finished production building on Facebook and puts the building's
 * localized name into the card description.
 */
using System.Collections.Generic;
using UnityEngine;

public class FB_ProductionBuildingCompleteActivity : FB_SocialActivity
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

    protected override void OnPrePost(Dictionary<string, string> facebookParams)
    {
        base.OnPrePost(facebookParams);
        // Every "[building]" becomes the text under "build_<id>_name".
        facebookParams["description"] = facebookParams["description"].Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
