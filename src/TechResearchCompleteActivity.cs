using System;
using System.Collections.Generic;

/// <summary>
/// Posts the "technology" card and inserts the localized technology name.
/// </summary>
public class TechResearchCompleteActivity : BaseSocialActivity
{
    private string technologyId;

    public override void StartActivity(Dictionary<string, string> parameters)
    {
        // Stored for OnPrePost, which runs later in the card callback.
        technologyId = parameters["technology"];
        StartSocialCardPost("technology", technologyId);
    }

    protected override void OnPrePost(SocialCard card)
    {
        // Replaces "[technology]" with the localized name from "technology_<id>_name".
        card.Description = card.Description.Replace("[technology]", Localize.Text("technology_" + technologyId + "_name"));
    }
}
