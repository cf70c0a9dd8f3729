/*
 * Starts a Facebook post of the "helpfix_done" card for the id under the "building" key.
 */
using System.Collections.Generic;
using UnityEngine;

public class FB_ShareRepairedBuildActivity : FB_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        string buildingId = parameters["building"];
        StartSocialCardPost("helpfix_done", buildingId);
    }
}
