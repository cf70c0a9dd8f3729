// Named events that live for the whole run: MessageSystem.Clear between scenes leaves these listeners in place.
using System;
using System.Collections.Generic;

public static class GlobalMessenger
{
	static readonly Dictionary<string, Action> mListeners = new Dictionary<string, Action>();

	public static void AddListener(string eventType, Action handler)
	{
		Action current;
		mListeners.TryGetValue(eventType, out current);
		mListeners[eventType] = current + handler;
	}

	public static void Broadcast(string eventType)
	{
		Action listeners;
		if (mListeners.TryGetValue(eventType, out listeners))
			listeners.Fire();
	}
}
