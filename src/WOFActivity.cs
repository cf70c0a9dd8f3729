using System.Collections.Generic;

/// <summary>
/// Posts the "wheel_of_fortune" card with an empty parameter; the card needs no argument.
/// </summary>
public class WOFActivity : BaseSocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        StartSocialCardPost("wheel_of_fortune", string.Empty);
    }
}
