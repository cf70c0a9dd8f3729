/*
 * Runs one Kakao Story post as a coroutine. Run hands the task to the provider and yields every
 * frame until OnCompleteInternal clears activityInProgress. On completion, Finish is raised only
 * while still in progress, a success popup is shown on true, and then onComplete fires.
 */
using System.Collections;
using System;
using UnityEngine;
using System.Collections.Generic;

public class KakaoTask : Task
{
    public event Action<bool> Finish;

	public string templateID;
	public string message;
	public Action<bool> onComplete = null;

    protected KakaoProvider Provider
    {
        get;
        set;
    }

    public override IEnumerator Run()
    {
        Provider = Core.SocialManager.GetProvider<KakaoProvider>();

        activityInProgress = true;
        Provider.DoKakaoStoryPost(this);
        while (activityInProgress)
            yield return null;
    }

    bool activityInProgress = false;
    public void OnCompleteInternal(bool status)
    {
        if (Finish != null && activityInProgress)
            Finish(status);

        if (status)
        {
            GUIErrorPopup.Show(Localize.Text("kakao_story_post_success"));
        }

        activityInProgress = false;
        onComplete.Fire(status);
    }
}
