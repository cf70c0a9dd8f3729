using System;
using System.Collections.Generic;

/// <summary>
/// Posts the "build" card for a finished production building and inserts its localized name.
/// </summary>
public class ProductionBuildingCompleteActivity : BaseSocialActivity
{
    private string buildingId;
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        // Stored for OnPrePost, which runs later in the card callback.
        buildingId = parameters["building"];
        StartSocialCardPost("build", buildingId);
    }

    protected override void OnPrePost(SocialCard card)
    {
        // Replaces "[building]" with the localized name from "build_<id>_name".
        card.Description = card.Description.Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
