/*
 * Creates a Task for a social card on one provider, reporting the outcome as a bool.
 */
using System;

public interface ISocialActivityProvider
{
	string providerId { get; }

	Task CreateTask(SocialCard card, Action<bool> onComplete);
}
