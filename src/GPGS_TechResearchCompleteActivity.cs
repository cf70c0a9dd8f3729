/*
 * Handles a finished technology research by looking up the "technology" social card for the given
 * id. When that card carries UserData, it reports that id to Unity's Social API as 100 percent
 * progress.
 */
using System.Collections.Generic;

public class GPGS_TechResearchCompleteActivity : SocialActivity
{
  private SocialCard cardPosted;
  private string technologyId;

  public override void StartActivity(Dictionary<string, string> parameters)
  {
    cardPosted = null;
    technologyId = parameters["technology"];

    // get card
    SocialCardService.GetSocialCard("technology", technologyId, "gpgs", OnGetCardFinished, true);
  }

  private void OnGetCardFinished(SocialCard obj)
  {
    if (!string.IsNullOrEmpty(obj.UserData))
    {
      UnityEngine.Social.ReportProgress(obj.UserData, 100f, null);
    }      
  }
}
