// Named events of one delegate type (Action, Action<int> ...): listeners are kept per event name until MessageSystem.Clear.
using System;
using System.Collections.Generic;

public static class MessengerBase<T> where T : class
{
	static readonly Dictionary<string, Delegate> mListeners = new Dictionary<string, Delegate>();

	static MessengerBase()
	{
		MessageSystem.Register(mListeners.Clear);
	}

	public static void AddListener(string eventType, T handler)
	{
		Delegate current;
		mListeners.TryGetValue(eventType, out current);
		mListeners[eventType] = Delegate.Combine(current, (Delegate)(object)handler);
	}

	// The listeners of the event, or null; a missing listener is logged unless the mode says it may be missing.
	public static T GetListeners(string eventType, MessengerMode mode)
	{
		Delegate current;
		if (mListeners.TryGetValue(eventType, out current))
			return current as T;
		if (mode == MessengerMode.REQUIRE_LISTENER)
			ALNOMEX.Log.Write("Messenger", "Broadcast of \"{0}\" has no listener.", eventType);
		return null;
	}
}
