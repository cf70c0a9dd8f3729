/*
 * Base for Facebook posts. A subclass calls StartSocialCardPost. The returned card is mapped into
 * feed parameters, which OnPrePost may edit, and then a FacebookFeedTask is queued. The task's
 * Finish event and a missing card both end in OnFinishInternal, which runs OnFinish and reports
 * successful posts to analytics.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Social activity specific for Facebook.
/// </summary>
public abstract class FB_SocialActivity : SocialActivity
{
    /// <summary>
    /// Stored only for a non-null card, and read only when status is true, which only the task
    /// raises after it is stored.
    /// </summary>
    private SocialCard cardPosted;

    protected void StartSocialCardPost(string cardType, string parameter)
    {
        SocialCardService.GetSocialCard(cardType, parameter, "fb", OnGetCardFinished, false);
    }

    protected virtual void OnPrePost(Dictionary<string, string> facebookParams)
    {
    }

    protected virtual void OnFinish(bool status)
    {
    }

    /// <summary>
    /// Called by the card service with the fetched card, or null when none is available.
    /// </summary>
    private void OnGetCardFinished(SocialCard card)
    {
        if (card != null)
        {
            cardPosted = card;

            Dictionary<string, string> facebookParams = new Dictionary<string, string>
            {
                { "link", card.Link },
                { "name", card.LinkDesc },
                { "picture", card.Picture },
                { "caption", card.Title },
                { "description", card.Description }
            };

            // Subclasses replace placeholders in "description" before the parameters go to the
            // task.
            OnPrePost(facebookParams);
            FacebookFeedTask postTask = ScriptableObject.CreateInstance<FacebookFeedTask>();
            postTask.SetParameters(facebookParams);
            // Routes the task's result through the same path as a missing card.
            postTask.Finish += OnFinishInternal;
            Core.TaskManager.AddToQueue(postTask, 1);
        }
        else
        {
            // A missing card counts as a failed post, so OnFinish still runs and no analytics are
            // sent.
            OnFinishInternal(false);
        }
    }

    private void OnFinishInternal(bool status)
    {
        // The subclass hook runs before analytics on both outcomes.
        OnFinish(status);
        if (status)
        {
            Analytics.ReportSocialCardPosted(cardPosted.Id, "fb");
        }
    }
}
