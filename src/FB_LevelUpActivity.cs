/*
 * Posts the "new_level" card for the "level" parameter on Facebook and grants the level-up reward
 * once posting succeeds.
 */
using System.Collections.Generic;

public class FB_LevelUpActivity : FB_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        string level = parameters["level"];
        StartSocialCardPost("new_level", level);
    }

    protected override void OnFinish(bool status)
    {
        // False comes from a failed post or a missing card.
        if (status)
        {
            GiveReward(SocialRewardType.LevelupPost);
        }
    }
}
