/*
 * Posts the "wheel_of_fortune" card on Facebook with an empty card parameter, ignoring the
 * parameters given.
 */
using System.Collections.Generic;

public class FB_WOFActivity : FB_SocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        StartSocialCardPost("wheel_of_fortune", string.Empty);
    }
}
