/*
 * Starts a VKontakte post of the "helpfix_need" social card for the building id given under the
 * "building" key.
 */
using System.Collections.Generic;
using UnityEngine;

public class VK_AskFriendsRepairBuildActivity : VK_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        string buildingId = parameters["building"];
        StartSocialCardPost("helpfix_need", buildingId);
    }
}
