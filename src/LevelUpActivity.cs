using System.Collections.Generic;

/// <summary>
/// Posts the "new_level" card for parameters["level"] and rewards the player only on success.
/// </summary>
public class LevelUpActivity : BaseSocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        string level = parameters["level"];

        StartSocialCardPost("new_level", level);
    }

    protected override void OnFinish(bool status)
    {
        // Reward is given only when the post task reports success.
        if (status) GiveReward(SocialRewardType.LevelupPost);
    }
}
