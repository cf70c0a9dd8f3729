using System.Collections.Generic;

/// <summary>
/// Posts the "building_upgrade" card for parameters["building"], with no reward and no text edits.
/// </summary>
public class BuildingUpgradeActivity : BaseSocialActivity
{
    public override void StartActivity(Dictionary<string, string> parameters)
    {
        StartSocialCardPost("building_upgrade", parameters["building"]);
    }
}
