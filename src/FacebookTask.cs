// Base of the Facebook posting tasks (feed dialog, Graph API post), after its sibling VkontakteTask.
using System.Collections;
using System;

/// <summary>
/// Runs one Facebook provider action and waits until the provider raises TaskCompleted.
/// </summary>
public abstract class FacebookTask : Task
{
    private bool activityInProgress = false;

    public event Action<bool> Finish;

    protected FacebookProvider Provider { get; set; }

    public override IEnumerator Run()
    {
        Provider = Core.SocialManager.GetProvider<FacebookProvider>();
        activityInProgress = true;
        Provider.TaskCompleted += OnFacebookComplete;
        DoPost();

        // The task waits without a timeout; it ends only when TaskCompleted fires.
        while (activityInProgress)
            yield return null;

        Provider.TaskCompleted -= OnFacebookComplete;
    }

    void OnFacebookComplete(bool status)
    {
        // Finish is raised at most once per run, even if the provider fires twice.
        if (Finish != null && activityInProgress)
            Finish(status);
        activityInProgress = false;
    }

    protected abstract void DoPost();
}
