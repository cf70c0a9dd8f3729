using System;
using System.Collections.Generic;

/// <summary>
/// Posts the "helpfix_need" card for the building named in parameters["building"].
/// </summary>
public class AskFriendsRepairBuildActivity : BaseSocialActivity
{
    private string buildingId;

    public override void StartActivity(Dictionary<string, string> parameters)
    {
        // Stored so OnPrePost, which runs later in the card callback, can fill in the building
        // name.
        buildingId = parameters["building"];
        StartSocialCardPost("helpfix_need", parameters["building"]);
    }

    protected override void OnPrePost(SocialCard card)
    {
        // Replaces every "[building]" placeholder with the localized name from key
        // "build_<id>_name".
        card.Description = card.Description.Replace("[building]", Localize.Text("build_" + buildingId + "_name"));
    }
}
