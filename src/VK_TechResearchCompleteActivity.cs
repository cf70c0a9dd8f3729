/*
 * Posts the "technology" card for finished research on VKontakte, putting the technology's
 * localized name into the message.
 */
using System.Collections.Generic;
using UnityEngine;

public class VK_TechResearchCompleteActivity : VK_SocialActivity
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

    protected override void OnPrePost(Dictionary<string, string> vkontakteParams)
    {
        base.OnPrePost(vkontakteParams);
        // Every "[technology]" becomes the text under "technology_<id>_name".
        vkontakteParams["message"] = vkontakteParams["message"].Replace("[technology]", Localize.Text("technology_" + technologyId + "_name"));
    }
}
