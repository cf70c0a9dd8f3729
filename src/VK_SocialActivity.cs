/*
 * Base for VKontakte posts. StartSocialCardPost fetches a card, and the card becomes a message and
 * attachments, which OnPrePost may edit. A VkontaktePostTask is then queued. Task completion and a
 * missing card both end in OnFinishInternal, which runs OnFinish and reports successful posts to
 * analytics.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Social activity specific for Vkontakte.
/// </summary>
public abstract class VK_SocialActivity : SocialActivity
{
    /// <summary>
    /// Stored only for a non-null card, and read only on a true status, which follows storing.
    /// </summary>
    private SocialCard cardPosted;

    protected void StartSocialCardPost(string cardType, string parameter)
    {
        SocialCardService.GetSocialCard(cardType, parameter, "vk", OnGetCardFinished, false);
    }

    protected virtual void OnPrePost(Dictionary<string, string> vkontakteParams)
    {
    }

    protected virtual void OnFinish(bool status)
    {
    }

    /// <summary>
    /// Receives the fetched card, or null when none is available.
    /// </summary>
    private void OnGetCardFinished(SocialCard card)
    {
        if (card != null)
        {
            cardPosted = card;

            Dictionary<string, string> vkontakteParams = new Dictionary<string, string>
            {
                { "message", card.Description },
                { "attachments", string.Concat(card.Picture, ",", card.Link) }
            };
            
            // Subclasses fill placeholders in "message" here.
            OnPrePost(vkontakteParams);
            VkontaktePostTask postTask = ScriptableObject.CreateInstance<VkontaktePostTask>();
            postTask.SetParameters(vkontakteParams);
            postTask.Finish += OnFinishInternal;
            Core.TaskManager.AddToQueue(postTask, 1);
        }
        else
        {
            // A missing card is treated as a failed post, so OnFinish still runs.
            OnFinishInternal(false);
        }
    }

    private void OnFinishInternal(bool status)
    {
        // The hook runs before analytics on both outcomes.
        OnFinish(status);
        if (status)
        {
            Analytics.ReportSocialCardPosted(cardPosted.Id, "vk");
        }
    }
}
