// Null-safe calls of Action delegates: x.Fire(...) does nothing when nobody is subscribed.
using System;
using ALNOMEX;

public static class ActionExtension
{
	public static void Fire(this Action action)
	{
		if (action != null)
			action();
	}

	public static void Fire<T>(this Action<T> action, T arg)
	{
		if (action != null)
			action(arg);
	}

	public static void Fire<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
	{
		if (action != null)
			action(arg1, arg2);
	}

	public static void Fire<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
	{
		if (action != null)
			action(arg1, arg2, arg3);
	}

	public static void Fire<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
	{
		if (action != null)
			action(arg1, arg2, arg3, arg4);
	}

	public static void Fire(this CancelAction action)
	{
		if (action != null)
			action();
	}

	// Fires the listeners waiting for one request; they are taken off first, so those that ask again wait for the next one.
	public static void FireRequest<T>(ref Action<T> listeners, T data)
	{
		var waiting = listeners;
		listeners = null;
		waiting.Fire(data);
	}
}
