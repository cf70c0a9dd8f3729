/*
 * Posts the "technology" card for finished research on Facebook, putting the technology's
 * localized name into the card description.
 */
using System.Collections.Generic;
using UnityEngine;

public class FB_TechResearchCompleteActivity : FB_SocialActivity
{
    /// <summary>
    /// Set in StartActivity and used in OnPrePost once the card is fetched.
    /// </summary>
    private string technologyId;

    public override void StartActivity(Dictionary<string, string> parameters)
    {
        technologyId = parameters["technology"];
        StartSocialCardPost("technology", technologyId);
    }

    protected override void OnPrePost(Dictionary<string, string> facebookParams)
    {
        base.OnPrePost(facebookParams);
        // Every "[technology]" becomes the text under "technology_<id>_name".
        facebookParams["description"] = facebookParams["description"].Replace("[technology]", Localize.Text("technology_" + technologyId + "_name"));
    }
}
