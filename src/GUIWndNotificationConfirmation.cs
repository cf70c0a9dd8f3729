// The notification prompt (wndGetNotificationDlg): asks once whether the game may send reminders and keeps the answer.
using UnityEngine;

public class GUIWndNotificationConfirmation : GUIWindow
{
	const string ASKED_KEY = "NotificationConfirmationAsked";
	const string ANSWER_KEY = "NotificationConfirmationAnswer";

	public static bool needShow
	{
		get { return UnityEngine.PlayerPrefs.GetInt(ASKED_KEY, 0) == 0; }
	}

	public static void LogPlayerPrefs()
	{
		ALNOMEX.Log.Write("GUIWndNotificationConfirmation", "{0}={1}; {2}={3}", ASKED_KEY, UnityEngine.PlayerPrefs.GetInt(ASKED_KEY, 0),
			ANSWER_KEY, UnityEngine.PlayerPrefs.GetInt(ANSWER_KEY, -1));
	}

	void Yes() { Answer(true); }
	void No() { Answer(false); }

	// Closing without an answer asks again next time.
	void Answer(bool allow)
	{
		UnityEngine.PlayerPrefs.SetInt(ASKED_KEY, 1);
		UnityEngine.PlayerPrefs.SetInt(ANSWER_KEY, allow ? 1 : 0);
		UnityEngine.PlayerPrefs.Save();
		LocalNotificationSheduler.NeedShedule = allow;
		CloseSelf();
	}
}
