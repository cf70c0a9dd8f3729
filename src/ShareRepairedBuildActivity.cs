using System;
using System.Collections.Generic;

/// <summary>
/// Posts the "helpfix_done" card once a building has been repaired.
/// </summary>
public class ShareRepairedBuildActivity : BaseSocialActivity
{
    private string buildingId;

    public override void StartActivity(Dictionary<string, string> parameters)
    {
        // Stored for OnPrePost, which runs later in the card callback.
        buildingId = parameters["building"];
        StartSocialCardPost("helpfix_done", parameters["building"]);
    }

    protected override void OnPrePost(SocialCard card)
    {
        // Replaces "[building]" with the localized name from "build_<id>_name".
        card.Description = card.Description.Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
