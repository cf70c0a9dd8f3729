using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps a card to Facebook feed parameters; the card Title becomes the caption.
/// </summary>
public class SocialActivityProviderFB : ISocialActivityProvider
{
    /// <summary>
    /// Also sent to SocialCardService and analytics to select and tag cards for this network.
    /// </summary>
    public string providerId { get { return "fb"; } }
    public Task CreateTask(SocialCard card, System.Action<bool> onComplete)
    {
        var parameters = new Dictionary<string, string> {
            {"link",        card.Link},
            {"name",        card.LinkDesc},
            {"picture",     card.Picture},
            {"caption",     card.Title},
            {"description", card.Description}
        };

        // Created with ScriptableObject.CreateInstance because the task is a ScriptableObject.
        var task = ScriptableObject.CreateInstance<FacebookFeedTask>();
        task.SetParameters(parameters);
        // onComplete receives the task's success flag and drives OnFinish and rewards.
        task.Finish += onComplete;
        return task;
    }
}
