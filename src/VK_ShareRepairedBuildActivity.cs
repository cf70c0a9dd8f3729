/*
 * Starts a VKontakte post of the "helpfix_done" card for the id under the "building" key.
 */
using System.Collections.Generic;

public class VK_ShareRepairedBuildActivity : VK_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        string buildingId = parameters["building"];
        StartSocialCardPost("helpfix_done", buildingId);
    }
}
