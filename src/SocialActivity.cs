/*
 * Base asset for social activities. Subclasses implement StartActivity, and GiveReward credits the
 * player with DataCore's reward for the post type.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SocialActivity : ScriptableObject
{
    public abstract void StartActivity(Dictionary<string, string> parameters);

    protected void GiveReward(SocialRewardType type)
    {
        Price reward = DataCore.Instance.GetRewardForSocialPost(type);
        reward.GiveMoneyToPlayer();
    }
}
