using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// VK wall post: the message is the description, and attachments list picture then link, joined by
/// a comma.
/// </summary>
public class SocialActivityProviderVK : ISocialActivityProvider
{
    public string providerId { get { return "vk"; } }
    public Task CreateTask(SocialCard card, System.Action<bool> onComplete)
    {
        var parameters = new Dictionary<string, string> {
            {"message",     card.Description},
            {"attachments", card.Picture + "," + card.Link }
        };

        var task = ScriptableObject.CreateInstance<VkontaktePostTask>();
        task.SetParameters(parameters);
        // onComplete receives the task's success flag.
        task.Finish += onComplete;
        return task;
    }
}
