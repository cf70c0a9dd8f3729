/*
 * Runs a VK action as a coroutine task: Run fetches the provider, subscribes to TaskCompleted,
 * starts the subclass's DoPost and yields each frame until completion is reported, then
 * unsubscribes.
 */
using System.Collections;
using System;

public abstract class VkontakteTask : Task
{
    private bool activityInProgress = false;

    public event Action<bool> Finish;

    protected VkontakteProvider Provider { get; set; }

    public override IEnumerator Run()
    {
        Provider = Core.SocialManager.GetProvider<VkontakteProvider>();
        activityInProgress = true;
        Provider.TaskCompleted += OnVkontakteComplete;
        DoPost();

        while (activityInProgress)
            yield return null;

        Provider.TaskCompleted -= OnVkontakteComplete;
    }

    void OnVkontakteComplete(bool status)
    {
        // Finish is raised only for the first completion while running.
        if (Finish != null && activityInProgress)
            Finish(status);
        activityInProgress = false;
    }

    protected abstract void DoPost();
}
