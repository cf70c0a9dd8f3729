// Google Analytics reports of the game (sessions, screens, events, timings), recorded through the game's log.
using System;
using System.Diagnostics;
using ALNOMEX;

public static class GoogleAnalytics
{
	static string screen;

	public static void StartNewSession()
	{
		Log.Write("GoogleAnalytics", "new session");
	}

	public static void ChangeScreen(string name)
	{
		screen = name;
		Log.Write("GoogleAnalytics", "screen \"{0}\"", name);
	}

	public static void FireEvent(string category, string action, string label, long value)
	{
		Log.Write("GoogleAnalytics", "event {0}/{1}/{2} = {3} (screen \"{4}\")", category, action, label, value, screen);
	}

	// Starts timing; the returned action stops it and reports the time, the first time it is called.
	public static Action StartLogTiming(string category, string name, string label)
	{
		var clock = Stopwatch.StartNew();
		bool reported = false;
		return () =>
		{
			if (reported)
			{
				return;
			}
			reported = true;
			Log.Write("GoogleAnalytics", "timing {0}/{1}/{2} = {3} ms", category, name, label, clock.ElapsedMilliseconds);
		};
	}
}
