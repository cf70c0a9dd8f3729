/*
 * Posts the "wheel_of_fortune" card on VKontakte with an empty card parameter, ignoring the
 * parameters given.
 */
using System.Collections.Generic;

public class VK_WOFActivity : VK_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        StartSocialCardPost("wheel_of_fortune", string.Empty);
    }
}
