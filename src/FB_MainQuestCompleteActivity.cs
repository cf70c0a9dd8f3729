/*
 * Posts the "finish_quest" card for the "quest" parameter on Facebook and grants the quest reward
 * after a successful post.
 */
using System.Collections.Generic;

public class FB_MainQuestCompleteActivity : FB_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        StartSocialCardPost("finish_quest", parameters["quest"]);
    }

    protected override void OnFinish(bool status)
    {
        // No reward when the card is missing or the post fails.
        if (status)
        {
            GiveReward(SocialRewardType.QuestPost);
        }
    }
}
