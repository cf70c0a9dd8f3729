// Broadcasts named game events (level up, quest completed ...) to the listeners added through MessengerBase.
using System;

public static class Messenger
{
	public static void Broadcast(string eventType, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		// Looks up only MessengerBase<Action>; each delegate type has its own static table, so a
		// listener added as Action<int> never hears this broadcast.
		MessengerBase<Action>.GetListeners(eventType, mode).Fire();
	}
}

public static class Messenger<T>
{
	/// <summary>
	/// By default, a broadcast that finds no Action&lt;T&gt; listener under this name is written to
	/// the log.
	/// </summary>
	public static void Broadcast(string eventType, T arg, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		MessengerBase<Action<T>>.GetListeners(eventType, mode).Fire(arg);
	}
}

public static class Messenger<T1, T2>
{
	public static void Broadcast(string eventType, T1 arg1, T2 arg2, MessengerMode mode = MessengerMode.REQUIRE_LISTENER)
	{
		MessengerBase<Action<T1, T2>>.GetListeners(eventType, mode).Fire(arg1, arg2);
	}
}
