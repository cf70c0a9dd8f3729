// Drops every scene-bound messenger listener (MessengerBase of any delegate type); called when a scene starts or ends.
using System;
using System.Collections.Generic;

public static class MessageSystem
{
	static readonly List<Action> mClearers = new List<Action>();

	internal static void Register(Action clear)
	{
		lock (mClearers)
			mClearers.Add(clear);
	}

	public static void Clear()
	{
		Action[] clearers;
		lock (mClearers)
			clearers = mClearers.ToArray();
		foreach (var clear in clearers)
			clear();
	}
}
