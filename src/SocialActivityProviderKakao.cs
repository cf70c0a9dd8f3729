/*
 * Creates a new KakaoTask asset for each social card, taking the template id from the card title
 * and the message from its description.
 */
using UnityEngine;

public class SocialActivityProviderKakao : ISocialActivityProvider
{
    public string providerId
    {
        get { return "kakao"; }
    }

    public Task CreateTask(SocialCard card, System.Action<bool> onComplete)
    {
        KakaoTask kctask = ScriptableObject.CreateInstance<KakaoTask>();
        kctask.onComplete = onComplete;
        kctask.templateID = card.Title;
        kctask.message = card.Description;

        return kctask;
    }
}
