using System.Collections.Generic;

/// <summary>
/// Posts the "finish_quest" card for parameters["quest"] and rewards the player only on success.
/// </summary>
public class MainQuestCompleteActivity : BaseSocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        StartSocialCardPost("finish_quest", parameters["quest"]);
    }

    protected override void OnFinish(bool status)
    {
        // Reward is given only when the post task reports success.
        if (status) GiveReward(SocialRewardType.QuestPost);
    }
}
