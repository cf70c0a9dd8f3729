using UnityEngine;

/// <summary>
/// Odnoklassniki post built from description, link and picture only; title and link text are
/// dropped.
/// </summary>
public class SocialActivityProviderOK : ISocialActivityProvider
{
    public string providerId { get { return "ok"; } }
    public Task CreateTask(SocialCard card, System.Action<bool> onComplete)
    {
        var task = ScriptableObject.CreateInstance<OdnoklassnikiPostTask>();
        task.SetParameters(card.Description, card.Link, card.Picture);
        // onComplete receives the task's success flag.
        task.Finished += onComplete;
        return task;
    }
}
