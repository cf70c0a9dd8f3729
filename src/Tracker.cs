/*
 * Forwards tracking calls to every registered tracker and records each call, so a tracker added
 * later can replay the calls it missed, in their original order. The history grows with every call
 * until ClearHistory empties it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Class manage list of trackers.
/// All methods redirect calls to trackers.
/// </summary>
public static class Tracker
{
	/// <summary>
	/// Each recorded call is kept as an action that is later applied to any tracker.
	/// </summary>
	static List<Action<ITracker>> mHistory = new List<Action<ITracker>>();
	static List<ITracker> mTrackers = new List<ITracker>();

	public static void SetUserId(string userId)
	{
		track(x => x.SetUserId(userId));
	}

	public static void SetFacebookUserId(string userId)
	{
		track(x => x.SetFacebookUserId(userId));
	}

	public static void SetUserName(string name)
	{
		track(x => x.SetUserName(name));
	}

    public static void SetGoogleUserId(string id)
    {
        track(x => x.SetGoogleUserId(id));
    }

	public static void LevelUp(int level)
	{
		track(x => x.LevelUp(level));
	}

	public static void PlayerReachMarker()
	{
		track(x => x.PlayerReachMarker());
	}

    public static void TutorialComplete()
    {
        track(x => x.TutorialComplete());
    }

    public static void FirstComixViewed()
	{
		track(x => x.FirstComixViewed());
	}

	public static void InAppPurchase(string name, int quantity, float revenue, string currency)
	{
        ALNOMEX.Log.Trace("Track.InAppPurchase name:{0} quantity:{1} revenue:{2} currency:{3}", name, quantity, revenue, currency);
		// Wrapping the call keeps an exception from one tracker from stopping the ForEach, so
		// later trackers in the list, and later trackers during a replay, still receive the
		// purchase.
		Action<ITracker> action = x => {
            ALNOMEX.Log.Trace("Track inapp: {0}", x);
            try {
				x.InAppPurchase(name, quantity, revenue, currency);
            } catch (Exception e) {
                ALNOMEX.Log.Trace("Track inapp: {1} exception\n{0}", e.Message, x.ToString());
            }
		};
		track(action);
	}

	static void track(Action<ITracker> action)
	{
        ALNOMEX.Log.Trace("Tracker:track count:{0}, history:{1}. {2}", mTrackers.Count, mHistory.Count, action);
		// The call is recorded before it is sent, so it is part of the history even when no
		// tracker is registered yet.
		mHistory.Add(action);
		mTrackers.ForEach(action);
	}

	public static void Add(ITracker tracker, bool playHistory = true)
	{
		// Adding the same tracker twice throws, which keeps it from receiving every event twice.
		if(mTrackers.Contains(tracker))
			throw new InvalidOperationException("Tracker already added.");
		
		mTrackers.Add(tracker);

		// Passing false registers the tracker for future calls only, without sending it the
		// earlier ones.
		if (playHistory) 
		{
			mHistory.ForEach(x=>x(tracker));
		}
	}

	public static void ClearHistory()
	{
		mHistory.Clear();
	}

	[DebugMenu("Tracker", "Track First Comix")]
	static void TrackFirstComix()
	{
		FirstComixViewed();
	}

	[DebugMenu("Tracker", "Track $1 Purchase")]
	static void TrackInApp()
	{
		InAppPurchase("experiment", 1, 1f, "USD");
	}

}
