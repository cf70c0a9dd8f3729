using System;

/// <summary>
/// Base class for activities that should post a card based on card type
/// </summary>
public abstract class BaseSocialActivity : SocialActivity
{
    /// <summary>
    /// Set only through Setup; StartSocialCardPost throws while it is still null.
    /// </summary>
    private ISocialActivityProvider _provider = null;
    /// <summary>
    /// Kept so a successful finish can report which card was posted.
    /// </summary>
    private SocialCard _cardPosted = null;

    //must be called BEFORE StartActivity!
    public BaseSocialActivity Setup(ISocialActivityProvider provider)
    {
        _provider = provider;
        return this;
    }

    /// <summary>
    /// Requests the card asynchronously; OnGetCardFinished runs when the service answers.
    /// </summary>
    protected void StartSocialCardPost(string cardType, string parameter)
    {
        if (_provider == null)
            throw new System.InvalidOperationException("BaseSocialActivity.Setup() was not called");

        // cardType picks the card template, parameter is its argument, and providerId selects the
        // network's variant.
        SocialCardService.GetSocialCard(cardType, parameter, _provider.providerId, OnGetCardFinished);
    }

    protected virtual void OnPrePost(SocialCard card) { }

    protected virtual void OnFinish(bool status) { }

    /// <summary>
    /// A null card skips posting and finishes at once with false, so subclasses still get OnFinish.
    /// </summary>
    private void OnGetCardFinished(SocialCard card)
    {
        if (card != null)
        {
            _cardPosted = card;

            // OnPrePost runs before the task is created, so providers read the edited card fields.
            OnPrePost(card);
            var activityTask = _provider.CreateTask(card, OnFinishInternal);
            Core.TaskManager.AddToQueue(activityTask);
        }
        else
            OnFinishInternal(false);
    }

    /// <summary>
    /// OnFinish runs before analytics, and only a true status is reported.
    /// </summary>
    private void OnFinishInternal(bool status)
    {
        OnFinish(status);
        if (status) Analytics.ReportSocialCardPosted(_cardPosted.Id, _provider.providerId);
    }
}
