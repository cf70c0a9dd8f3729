/*
 * Schedules Android local notifications through static calls on a Java notifications class, and
 * keeps the scheduled set in a list persisted in DataVault. Each instance holds the text, time,
 * repeat settings and user data of one alarm. Shedule first cancels any entry with the same Id,
 * then passes the alarm to Java and saves the list. The static Unshedule methods cancel natively
 * and drop list entries. The list loads lazily on first access and is rewritten after every
 * change, and UnsheduleAll reports analytics from it before clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


/// <summary>
/// Equality and hash code use only Id, so list lookups such as Contains treat two instances with
/// the same Id as the same notification.
/// </summary>
public sealed class LocalNotification : IInfo
{
	private Dictionary<string, string> _userData = new Dictionary<string, string> ();

	public LocalNotification (int id, string message)
	{
		Id = id;
		// Message is kept in the form returned by EmojiUtil.Process; Shedule logs it through
		// EmojiUtil.UnProcess but sends the stored form to Java.
		Message = EmojiUtil.Process (message);
		UserData = new InfoStorage (_userData);
	}


	/// <summary>
	/// Parameterless constructor passed as the item factory when the Notifications list is loaded
	/// from DataVault.
	/// </summary>
	private LocalNotification ()
	{
		UserData = new InfoStorage (_userData);
	}

	public int Id { get; set; }

	public int EntryId { get; set; }

	public string Title;
	public string Message;
	public string Image;
	public DateTime When;
	public bool UseSound;
	/// <summary>
	/// whether the notification should be repeated at fixed intervals
	/// </summary>
	public bool Repeating;
	/// <summary>
	/// Interval between repeating notifications in seconds
	/// </summary>
	public int RepeatingIntervalSeconds;
	public string Tag;
	/// <summary>
	/// Only Shedule reads this, turning it into a timeout measured from When.
	/// </summary>
	public DateTime? ExpirationTime;

	public readonly InfoStorage UserData;

	public static bool Available
	{
		get { return true; }
	}

	private static int readStartReasonNotificationId ()
	{
		AndroidJavaClass native = new AndroidJavaClass ("com.ixvevik.aquapolisgame.AquapolisNativeActivityProxy");
		return native.GetStatic<int> ("StartReasonNotificationId");
	}

	private static int startReasonNotificationId = -1;
	private static bool bStartReasonIdWasRead = false;

	/// <summary>
	/// Read from the Java static once and cached. UnsheduleCommon clears the cache and sets the
	/// Java value back to -1, which UpdateAnalytics treats as no launching id.
	/// </summary>
	public static int StartReasonNotificationId {
		get {
			if (!bStartReasonIdWasRead) {
				bStartReasonIdWasRead = true;
				startReasonNotificationId = readStartReasonNotificationId ();
				ALNOMEX.Log.Write ("Notification", "StartReasonNotificationId --> {0}", startReasonNotificationId);
			}
			return startReasonNotificationId;
		}
	}

	private static void ResetStartReasonNotificationId ()
	{
		AndroidJavaClass native = new AndroidJavaClass ("com.ixvevik.aquapolisgame.AquapolisNativeActivityProxy");
		native.SetStatic<int> ("StartReasonNotificationId", -1);
	}

	public void Store(IInfoStorage storage)
	{
        
        var bNew = true;
        // Each field is written under a short key such as I, E or T; Restore accepts these as well
        // as the longer names.
        storage.SetNotDefaultValue(bNew ? "I" : "Id", Id);
        storage.SetNotDefaultValue(bNew ? "E" : "EntryId", EntryId);
        storage.SetNotDefaultValue(bNew ? "T" : "Title", Title);
        storage.SetNotDefaultValue(bNew ? "M" : "Message", Message);
        storage.SetNotDefaultValue(bNew ? "IM" : "Image", Image);
        storage.SetNotDefaultValue(bNew ? "W" : "When", When);
        storage.SetNotDefaultValue(bNew ? "S" : "UseSound", UseSound);
        storage.SetNotDefaultValue(bNew ? "R" : "Repeating", Repeating);
        storage.SetNotDefaultValue(bNew ? "RI" : "RepeatingIntervalSeconds", RepeatingIntervalSeconds);
        storage.SetNotDefaultValue(bNew ? "TG" : "Tag", Tag);
        if (_userData.Count > 0)
            _userData.Store(bNew ? "U" : "UserData", storage);
    }

	public void Restore(IInfoStorage storage)
	{
        // The short-key layout is detected by the presence of M; without it every field is read
        // under its long name.
        var bNew = storage.Contains("M");
		Id = storage.GetInt32 (bNew ? "I" : "Id", 0);
		EntryId = storage.GetInt32 (bNew ? "E" : "EntryId", 0);
		Title = storage.GetString (bNew ? "T" : "Title");
		Message = storage.GetString (bNew ? "M" : "Message");
        Image = storage.GetString(bNew ? "IM" : "Image",string.Empty);
        When = storage.GetDateTime (bNew ? "W" : "When");
		UseSound = storage.GetBoolean (bNew ? "S" : "UseSound", false);
		Repeating = storage.GetBoolean (bNew ? "R" : "Repeating");
		RepeatingIntervalSeconds = storage.GetInt32 (bNew ? "RI" : "RepeatingIntervalSeconds", 0);
		Tag = storage.GetString (bNew ? "TG" : "Tag");

		_userData.Restore (bNew ? "U" : "UserData", storage);
	}

	public override bool Equals (object obj)
	{
		if (!(obj is LocalNotification))
		{
			return false;
		}

		return Id == ((LocalNotification)obj).Id;
	}

	public override int GetHashCode ()
	{
		return Id;
	}

	public void Shedule ()
	{
		// Contains compares only Id, so rescheduling an Id first cancels its native alarm and
		// removes the old list entry.
		if (Notifications.Contains(this) == true)
			Unshedule();

		// Seconds until When, truncated toward zero: a When 90.7 s from now gives 90, and a past
		// When gives zero or a negative count.
		var seconds = (int)(When - DateTime.Now).TotalSeconds;
		if (!Repeating)
            ALNOMEX.Log.Write ("LocalNotification", "Shedule: #{0} at {2} (after {3}): '{1}' image='{4}'",
			                   Id, EmojiUtil.UnProcess (Message),
			                   When,
			                   TimeSpan.FromSeconds (seconds),
			                   Image);
		else
            ALNOMEX.Log.Write ("LocalNotification", "Shedule: #{0} at {2} (after {3} with period {4}): '{1}'  image='{5}'",
			                   Id, EmojiUtil.UnProcess (Message),
			                   When,
			                   TimeSpan.FromSeconds (seconds),
			                   TimeSpan.FromSeconds (RepeatingIntervalSeconds),
			                   Image);

		// Timeout stays 0 unless ExpirationTime is after When; for example, When at 10:00 and
		// expiry at 10:30 gives 1,800,000 ms.
		long timeout = 0;// - timeout (ms), if (ExpirationTime < When) then ignored
		if (ExpirationTime != null && When < ExpirationTime) {
			timeout = (long)(ExpirationTime - When).Value.TotalMilliseconds;
			if (timeout < 0)
				timeout = 0;
		}
		
		// Strings go to Java as UTF-8 byte arrays. The repeat interval is converted to
		// milliseconds in long arithmetic, so a large second count does not overflow int.
		NotificationsClass.CallStatic ("SetAlarmNotification",
		                               Id, Encoding.UTF8.GetBytes (Title),
		                               Encoding.UTF8.GetBytes (Message), seconds, UseSound ? 1 : 0, Repeating ? 1 : 0, RepeatingIntervalSeconds * 1000L, timeout, Image, Encoding.UTF8.GetBytes (string.Empty));

		// Added after the native call and saved at once, so the stored list matches what was
		// handed to Java.
		Notifications.Add (this);
		SaveList ();
		GC.KeepAlive (timeout);
	}

	public static void PostSheduleAll()
	{}

	public void Unshedule ()
	{
		Unshedule (Id);
	}

	public static LocalNotification FindSheduled(int id)
	{
		foreach (var item in Notifications)
		{
			if (item.Id == id)
			{
				return item;
			}
		}
		
		return null;
	}

	public static void Unshedule (int id)
	{
		ALNOMEX.Log.Write ("LocalNotification", "Unshedule: #{0}", id);
		// The native alarm is cancelled even when no list entry has this id.
		NotificationsClass.CallStatic ("CancelAlarmNotification", id);
		
		foreach (var item in Notifications)
		{
			if (item.Id == id)
			{
				Notifications.Remove (item);
				SaveList ();
				// Leaving the loop right after Remove is required, because continuing a foreach
				// over a modified List throws InvalidOperationException; only the first match is
				// removed.
				break;
			}
		}
	}

	static void UpdateAnalytics ()
	{
        ALNOMEX.Log.Write ("LocalNotification", "UpdateAnalytics");
		int reasonNotificationId = StartReasonNotificationId;
		bool hasAccepted = false;
		var now = DateTime.Now;

		foreach (LocalNotification item in LocalNotification.GetSheduledNotifications())
		{
		    // Each notification whose time has passed is reported, and any such item marks the
		    // launch as having an accepted notification.
		    if (item.When < now)
		    {
                Analytics.NotificationSet(item.Id, item.Tag);
                hasAccepted = true;
            }
		}

        bool bNotificationStatAccepted = false;
		if (hasAccepted)
		{
            Analytics.NotificationAccepted(reasonNotificationId);

			if (reasonNotificationId != -1)
			{
				// Reports the seconds from the launching notification's When to now; a
				// notification due 120 s ago reports 120.
				var launchingNotification = GetSheduledNotifications().FirstOrDefault(ln => ln.Id == reasonNotificationId);
				if (launchingNotification != null)
				{
					Analytics.NotificationStatAcceptedClient (reasonNotificationId, (int)(now-launchingNotification.When).TotalSeconds);
                    bNotificationStatAccepted = true;
                }
            }
        }

	    // Ids of 101 and above go to the server report regardless of the branch above. Lower ids,
	    // including -1, report not accepted unless the client report was sent.
	    if (reasonNotificationId >= 101)
	    {
            Analytics.NotificationStatAcceptedServer(reasonNotificationId);
        } else if (!bNotificationStatAccepted) {
	        Analytics.NotificationStatNotAccepted();
        }
    }

	static void UnsheduleAllOld()
	{
		// Runs once per vault: the flag is saved before ids 0 to 99 are cancelled natively, and
		// the list is not touched.
		bool oldCleared = DataVault.Vault.GetBoolean ("UnsheduleAllOld", false);
		if (oldCleared)
			return;
		DataVault.Vault.SetValue ("UnsheduleAllOld", true);
		for(int i = 0; i != 100; ++i)
		{
			NotificationsClass.CallStatic ("CancelAlarmNotification", i);
		}
	}

	public static void UnsheduleAll ()
	{
		// Analytics must run first, because UnsheduleCommon resets the launching id and empties
		// the list they read; UnsheduleCrash skips this step.
		UpdateAnalytics ();
		ALNOMEX.Log.Write ("LocalNotification", "UnsheduleAll");
		UnsheduleCommon ();
	}

	public static void UnsheduleCrash ()
	{
		ALNOMEX.Log.Write ("LocalNotification", "UnsheduleCrash");
		UnsheduleCommon ();
	}

	static void UnsheduleCommon()
	{
		startReasonNotificationId = -1;
		bStartReasonIdWasRead = false;
		ResetStartReasonNotificationId ();

		foreach (var item in Notifications)
		{
			// Id 123 keeps its native alarm, though the list is still cleared below.
			if (item.Id != 123)
			{
				NotificationsClass.CallStatic ("CancelAlarmNotification", item.Id);
			}
		}
		UnsheduleAllOld(); //<-- Force clean old format alarams

		Notifications.Clear ();
		SaveList ();
	}

	static readonly AndroidJavaClass NotificationsClass = new AndroidJavaClass ("com.ixvevik.aquapolisgame.Notifications");

    /// <summary>
    /// Iterates the live list, so scheduling or unscheduling while enumerating makes List throw.
    /// </summary>
    public static IEnumerable<LocalNotification> GetSheduledNotifications()
    {
        foreach (var n in Notifications)
        {
            yield return n;
        }
    }

	private static List<LocalNotification> _listAll;

    private static List<LocalNotification> Notifications
    {
        get
        {
            if (_listAll != null)
                return _listAll;
            _listAll = new List<LocalNotification>();
            // Loads from NTF when that key exists, otherwise from Notifications.
            _listAll.Restore(DataVault.Vault.Contains("NTF") ? "NTF": "Notifications", DataVault.Vault, () => new LocalNotification());
            return _listAll;
        }
    }

    static void SaveList()
    {
        const bool bNew = true;
        _listAll.Store(bNew ? "NTF" : "Notifications", DataVault.Vault);

        if (bNew)
        {
            DataVault.Vault.RemoveChild ("Notifications");
            _listAll.Store("NTF", DataVault.Vault);
        } else
        {
            _listAll.Store("Notifications", DataVault.Vault);
        }
    }
}
