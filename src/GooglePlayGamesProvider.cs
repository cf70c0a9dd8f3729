/*
 * Connects the game's social-provider layer to Google Play Games on Android. It initializes the
 * platform, signs the player in, reports sign-in results and mirrors the game's achievement
 * progress to the service. Initialize starts a coroutine that waits for actual game data, tries a
 * silent sign-in, then pushes every achievement through ProcessAchievementWorker and
 * SetupAchievement each time Achievements.Version changes. Login, TrySilentLogin and the coroutine
 * all end in IssueOnLogin, which announces the login-state change, fires and clears the pending
 * mOnLogin callback and passes the user name and id to Tracker.
 */
#define ENABLE_GPGS

using System;
using System.Collections;
using System.Diagnostics;
using ALNOMEX;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Achievement = GooglePlayGames.BasicApi.Achievement;

internal class GooglePlayGamesProvider : SocialProvider, ISupportAchievements, ISupportLeaderBoards
{
	/// <summary>
	/// Guards that keep the achievements UI from being opened twice; OnPause clears both guards, so
	/// the UI can open again after the app returns.
	/// </summary>
	private bool mAchievementsShowed;

	private bool mLeaderboardsShowed;

	/// <summary>
	/// Becomes true once a successful sign-in has been announced; Logout resets it so that the next
	/// success is announced again.
	/// </summary>
	private bool _LastLoginState;

	/// <summary>
	/// Callback set by Login; IssueOnLogin takes and clears it, so each stored callback fires at
	/// most once.
	/// </summary>
	private Action<bool> mOnLogin;

	private const string LAST_LOGIN_GPGGS_TIME_KEY = "lastGPGSLoginTime";

	/// <summary>
	/// Counts failed interactive prompts; TrySilentLogin stops prompting once this reaches 2.
	/// </summary>
	private const string GPGS_ASK_COUNTER_KEY = "GPGSAskCounter";


	public GooglePlayGamesProvider()
	{
	}


	/// <summary>
	/// Calls compile away unless ENABLE_GPGS or AQUALOG is defined; ENABLE_GPGS is defined at the
	/// top, so tracing is kept here.
	/// </summary>
	[Conditional("ENABLE_GPGS")]
	[Conditional("AQUALOG")]
	private static void trace(string format, params object[] p)
	{
		Log.Write("GooglePlayGamesProvider", format, p);
	}

	/// <summary>
	/// Subscribed to PersistentGameObject.OnPause in Initialize.
	/// </summary>
	void OnPause(bool pause)
	{
		if (pause)
		{
			mAchievementsShowed = false;
			mLeaderboardsShowed = false;
		}
	}


	public override SocialCaps caps
	{
		get { return SocialCaps.None; }
	}

	public override string providerId
	{
		get { return "google"; }
	}

	public override string UserId
	{
		get
		{
			// Returns null when either the platform instance or its local user is missing.
			if (GooglePlayGames.PlayGamesPlatform.Instance != null && GooglePlayGames.PlayGamesPlatform.Instance.localUser != null)
				return GooglePlayGames.PlayGamesPlatform.Instance.localUser.id;

			return null;
		}
	}

	public override void UserToken(Action<string> callback)
	{
		// Guards against the token callback running more than once, so the caller's callback fires
		// once per UserToken call.
		var tokenDelivered = false;

		GooglePlayGames.PlayGamesPlatform.Instance.GetIdToken((string token) =>
		{
			if (tokenDelivered)
			{
				return;
			}

			tokenDelivered = true;

			trace("GetServerAuthCode: token = {0}", token);

			// The token is handed to RunOnGameThread, so the caller's callback runs on Unity's
			// game thread.
			GooglePlayGames.OurUtils.PlayGamesHelperObject.RunOnGameThread(() =>
			{
				callback.Fire(token);
			});
		});
	}

	public override string UserName
	{
		get
		{
			if (GooglePlayGames.PlayGamesPlatform.Instance != null && GooglePlayGames.PlayGamesPlatform.Instance.localUser != null)
				return GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName;

			return "Undefined GPGS User.";
		}
	}

	protected override bool GetNeedRewardFirstLogin()
	{
		return false;
	}

	/// <summary>
	/// Shared end point of every sign-in path; on failure it only fires the pending callback.
	/// </summary>
	void IssueOnLogin(bool success)
	{
		trace("IssueOnLogin({0})", success);
		if (success)
		{
			UnityEngine.PlayerPrefs.SetString("lastGPGSLoginTime1.22", "0");
			// Only the change from false to true raises IssueLoginStateChanged, so repeated
			// successes do not announce again.
			if (!_LastLoginState)
			{
				_LastLoginState = true;
				IssueLoginStateChanged();
			}
			else
			{
				trace("_LastLoginStateIssued == true - IssueLoginStateChanged IGNORED");
			}
		}

		if (mOnLogin != null)
		{
			// The field is cleared before the call, so a callback that calls Login again keeps its
			// new mOnLogin.
			var tmp = mOnLogin;
			mOnLogin = null;
			tmp(success);
		}

		if (success)
		{
			Tracker.SetUserName(UserName);
			Tracker.SetGoogleUserId(UserId);
		}
	}

	private static Achievement GetAchievement(string name)
	{
		if (GooglePlayGames.PlayGamesPlatform.Instance == null) return null;
		if (GooglePlayGames.PlayGamesPlatform.Instance.Client == null) return null;

		return GooglePlayGames.PlayGamesPlatform.Instance.Client.GetAchievement(name);
	}

	/// <summary>
	/// On failure it drops any pending callback and retries with the interactive Authenticate; on
	/// success it goes straight to OnLogin.
	/// </summary>
	void OnSilentAutenticate(bool success)
	{
		trace("OnSilentAutenticate({0})", success);
		if (!success && GooglePlayGames.PlayGamesPlatform.Instance != null)
		{
			trace("OnSilentAutenticate: Authenticate");
			mOnLogin = null;
			GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnLogin);
			return;
		}
		else
		{
			OnLogin(success);
		}

		trace("OnSilentAutenticate done.");
	}

	public override void Initialize()
	{
		trace("Initialize, IsAvailable: {0}", IsAvailable);
		if (!IsAvailable)
			return;
		var gpConfig = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
				.Build();

		GooglePlayGames.PlayGamesPlatform.InitializeInstance(gpConfig);
		if (GooglePlayGames.PlayGamesPlatform.Instance != null)
		{
			// Keeps the client reachable up to this point after InitializeInstance.
			GC.KeepAlive(GooglePlayGames.PlayGamesPlatform.Instance.Client);
		}
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		PersistentGameObject.OnPause += OnPause;
		base.Initialize();
		// Starts the silent sign-in and achievement sync loop.
		CoroutineHelper.StartCoroutineWrapper(ProcessPendingEvents());
	}

	public void TrySilentLogin(bool needToTry)
	{
		if (!IsAvailable)
		{
			return;
		}

		if (GooglePlayGames.PlayGamesPlatform.Instance != null)
		{
			trace("Try silent authenticate.");
			var askCounter = UnityEngine.PlayerPrefs.GetInt(GPGS_ASK_COUNTER_KEY, 0);
			var ticks = long.Parse(UnityEngine.PlayerPrefs.GetString(LAST_LOGIN_GPGGS_TIME_KEY, "0"));
			// The 2 * 60 * 60 threshold below is two hours in seconds (7200).
			double elapsedSeconds = DateTime.Now.Subtract(DateTime.FromBinary(ticks)).TotalSeconds;
			// Prompts (silent false) when no failure time is stored (ticks 0), or when asked to
			// try, more than 7200 s have passed and fewer than 2 prompts failed. Example: a
			// failure 3 hours ago with askCounter 1 gives 10800 > 7200 and 1 < 2, so the player is
			// prompted; with askCounter 2 the attempt stays silent.
			var silent = !(ticks == 0 || needToTry && elapsedSeconds > 2 * 60 * 60 && askCounter < 2);
			trace("silent:" + silent);
			GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(success =>
			{
				trace("success:" + success);
				if (success)
				{
					// Success resets the stored time to "0"; only a failed prompt records the time
					// and increments the counter, while silent failures change nothing.
					UnityEngine.PlayerPrefs.SetString(LAST_LOGIN_GPGGS_TIME_KEY, "0");
				}
				else if (!silent)
				{
					UnityEngine.PlayerPrefs.SetString(LAST_LOGIN_GPGGS_TIME_KEY, DateTime.Now.ToBinary().ToString());
					UnityEngine.PlayerPrefs.SetInt(GPGS_ASK_COUNTER_KEY, ++askCounter);
				}
				IssueOnLogin(success);
			}, silent);
			trace("Try silent authenticate - Done");
		}
	}

	public override void Login(Action<bool> onLogin)
	{
		trace("Login");
		// Stored first so that every branch below delivers its result to onLogin through
		// IssueOnLogin.
		mOnLogin = onLogin;
		if (!IsAvailable)
		{
			IssueOnLogin(false);
		}
		else if (GooglePlayGames.PlayGamesPlatform.Instance == null)
		{
			IssueOnLogin(false);
		}
		else if (IsLogined)
		{
			IssueOnLogin(true);
		}
		else
		{
			GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnLogin);
		}
	}

	/// <summary>
	/// Waits at least 0.5 s, then keeps asking for the id token every 0.5 s while sign-in succeeded
	/// but the token is still null, and only then reports the result.
	/// </summary>
	void OnLogin(bool success)
	{
		trace("OnLogin({0})", success);
		Action<string> onToken = null;
		onToken = (string token) =>
		{
			if (success && token == null)
			{
				trace("OnLogin Wait: UserToken == null - continue waiting...");
				Timer.Delay(0.5f, () => { UserToken(onToken); });
			}
			else
			{
				IssueOnLogin(success);

				// Первый вход только в игре.
				if (success && PlayerPrefs.UseOnce("GPGS.logined") && !DataCore.PlayerMadeLoginToGPGS)
				{
					DataCore.PlayerMadeLoginToGPGS = true;
					OnFirstLogin();
				}
			}
		};

		// Вдруг сразу нет. Не может быть, но вдруг.
		Timer.Delay(0.5f, () =>
		{
			UserToken(onToken);
		});
	}

	protected override void SendFirstLoginAnalytics()
	{
		// Reads localUser without null checks and relies on a completed sign-in.
		Analytics.SocialFirstLogin("google", GooglePlayGames.PlayGamesPlatform.Instance.localUser.id, GooglePlayGames.PlayGamesPlatform.Instance.localUser.userName, "{}");
	}

	public override void Logout()
	{
		trace("Logout");
		// Reset before the early returns, so the next success is announced even when no one was
		// signed in.
		_LastLoginState = false;
		if (!IsLogined)
			return;

		if (GooglePlayGames.PlayGamesPlatform.Instance == null)
			return;

		GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
	}

	public override bool IsLogined
	{
		get
		{
			return IsLoginedCore();
		}
	}

	bool IsLoginedCore()
	{
		if (!IsAvailable)
		{
			return false;
		}

		if (GooglePlayGames.PlayGamesPlatform.Instance.localUser == null)
		{
			trace("IsLogined: PlayGamesPlatform.Instance.localUser == null");
			return false;
		}

		// False when unavailable or without a local user; otherwise the platform's authenticated
		// flag decides.
		return GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated;
	}

	protected override bool IsAvailableInternal
	{
		get
		{
			// Магазин Amazon не поддерживает Google Play Игры, исключаем.
			return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android && !GameInfo.isAmazonBuild;
		}
	}

	/// <summary>
	/// The finally block reports result (true only for an already unlocked achievement) on every
	/// early return. Paths that pass the callback to ReportProgress or to the reveal and increment
	/// chain clear invokeCallback, so the callback is not fired twice.
	/// </summary>
	static void SetupAchievement(string id, Achievements.IAchievementEntry entry, Action<bool> callback)
	{
		var invokeCallback = true;
		var result = false;
		try
		{
			var name = entry == null ? "null" : entry.name;
			if (string.IsNullOrEmpty(id))
			{
				Log.Error("SetupAchievement: id not specified, nothing to do");
				return;
			}
			if (entry == null)
			{
				Log.Error("SetupAchievement: entry not specified, nothing to do");
				return;
			}

			if (GooglePlayGames.PlayGamesPlatform.Instance == null)
			{
				Log.Error("SetupAchievement: PlayGamesPlatform not initialized, nothing to do");
				return;
			}

			if (GooglePlayGames.PlayGamesPlatform.Instance.localUser == null
				|| !GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
			{
				Log.Error("SetupAchievement: PlayGamesPlatform not authenticated, nothing to do");
				return;
			}

			var nativeAchievement = GetAchievement(id);
			if (nativeAchievement == null)
			{
				trace("SetupAchievement: use native style of work with achievements for: {0}({1})'", name, id);
				// With no cached native achievement, the entry's progress value is sent through
				// ReportProgress instead of in steps.
				GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(id, entry.progress, callback);
				invokeCallback = false;
				return;
			}

			if (nativeAchievement.IsUnlocked)
			{
				result = true;
				return;
			}

			if (!nativeAchievement.IsIncremental)
			{
				Log.Error("GPGS: Trying to setup progress for non incremental achievement: {0}({1})'", name, id);
				GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(id, entry.progress, callback);
				invokeCallback = false;
				return;
			}

			if (nativeAchievement.TotalSteps != entry.totalSteps)
			{
				Log.Error("GPGS: Count of total steps mismatch for: {0}({1}) achievement.TotalSteps = {2} but declared in xml is {3}", name, id, nativeAchievement.TotalSteps, entry.totalSteps);
				// A step count that differs from the service's is not sent and is reported as
				// false.
				return;
			}

			var callbackOnIncrement = callback;
			var incrementAchievement = new Action(() =>
			{
				// Example: entry at 7 steps and native at 4 gives delta 3. The cached CurrentSteps
				// becomes 7 before sending, so a later pass computes 0 and just reports true.
				// Steps are never decremented.
				var delta = entry.currentSteps - nativeAchievement.CurrentSteps;
				if (delta > 0)
				{
					nativeAchievement.CurrentSteps = entry.currentSteps;

					GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(id, delta, callbackOnIncrement);
					trace("Increment {0} by steps {1}", name, delta);
				}
				else
				{
					if (callbackOnIncrement != null)
					{
						callbackOnIncrement(true);
					}
				}
			});
			// Only entries marked isBeginProgress are sent; any other entry falls through and is
			// reported as false. A hidden achievement is revealed first and incremented only if
			// the reveal succeeds.
			if (entry.isBeginProgress)
			{
				if (GooglePlayGames.PlayGamesPlatform.Instance.Client == null)
				{
					Log.Error("Native client is null: {0}({1})", name, id);
					return;
				}
				if (nativeAchievement.IsRevealed)
				{
					incrementAchievement();
					invokeCallback = false;
				}
				else
				{
					var cbTmp = callback;
					Action<bool> revealAchievement = (bool ok) =>
					{
						if (ok)
						{
							nativeAchievement.IsRevealed = true;
							incrementAchievement();
						}
						else
						{
							if (cbTmp != null)
							{
								cbTmp(false);
							}
						}
					};

					GooglePlayGames.PlayGamesPlatform.Instance.Client.RevealAchievement(id, revealAchievement);
					trace("Reveal achievement {0}", name);
					invokeCallback = false;
				}
			}
		}
		finally
		{
			if (invokeCallback && callback != null)
			{
				callback(result);
			}
		}
	}

	IEnumerator ProcessPendingEvents()
	{
		if (!IsAvailable)
		{
			trace("ProcessPendingEvents: Unavailable");
			yield break;
		}

		// Once the city is loaded, a player who signed in and did not sign out is signed in again, without a prompt.
		while (!DataCore.AllDataIsActual)
			yield return new UnityEngine.WaitForEndOfFrame();
		GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(IssueOnLogin, true);

		// Starts at int.MaxValue so that the first pass differs from any normal version and
		// processes all achievements.
		var lastVersion = int.MaxValue;
		for (; ;)
		{
			// Dot execute achievements progress if data is not actual.
			if (!DataCore.AllDataIsActual)
			{
				yield return new UnityEngine.WaitForEndOfFrame();
				continue;
			}

			if (!IsLogined)
			{
				yield return new UnityEngine.WaitForEndOfFrame();
				continue;
			}

			var nextVersion = Achievements.Version;
			if (lastVersion == nextVersion)
			{
				yield return new UnityEngine.WaitForEndOfFrame();
				continue;
			}
			lastVersion = nextVersion;

			// Achievements are processed one at a time, and each one's completion is awaited
			// before the next starts.
			foreach (var achievement in Achievements.GetAchievements())
			{
				var inProgress = true;
				Action<bool> onComplete = (bool success) => { inProgress = false; };

				var waitBeforeWarn = new Stopwatch();
				waitBeforeWarn.Start();
				ProcessAchievementWorker(achievement, onComplete);
				while (inProgress)
				{
					yield return new UnityEngine.WaitForEndOfFrame();

					// After 10 s without a response, onComplete(false) ends the wait; a late
					// callback only clears the same flag again.
					if (waitBeforeWarn.ElapsedMilliseconds > 10000)
					{
						trace("Achievement is stop responding: {0}", achievement.name);
						onComplete(false);
					}
				}

				yield return new UnityEngine.WaitForSeconds(0.1f);
			}

			// After a full pass, waits 1 s before checking Achievements.Version again.
			yield return new UnityEngine.WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Entries without a GPGS id complete at once with false, so the coroutine does not wait on
	/// them; otherwise SetupAchievement owns the callback.
	/// </summary>
	void ProcessAchievementWorker(Achievements.IAchievementEntry achievement, Action<bool> callback)
	{
		var invokeCallback = true;

		try
		{
			var gpgsId = achievement.GPGSId;
			if (string.IsNullOrEmpty(gpgsId))
			{
				return;
			}

			SetupAchievement(gpgsId, achievement, callback);

			invokeCallback = false; // method bellow setup callback and will invoke it self
		}
		finally
		{
			if (invokeCallback && callback != null)
			{
				callback(false);
			}
		}
	}

	/// <summary>
	/// Opens at most once until the next pause clears mLeaderboardsShowed.
	/// </summary>
	public void ShowLeaderBoards()
	{
		if (IsLogined)
		{
			if (!mLeaderboardsShowed)
			{
				mLeaderboardsShowed = true;
				GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
			}
		}
	}

	/// <summary>
	/// Same rule as ShowLeaderBoards, guarded by mAchievementsShowed.
	/// </summary>
	public void ShowAchievements()
	{
		if (IsLogined)
		{
			if (!mAchievementsShowed)
			{
				mAchievementsShowed = true;
				GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
			}
		}
	}

	[DebugMenu("Mechanics/Achievements")]
	static string[] GetGPGSAchievements(string item)
	{
		if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
		{
			return new[] { "Bad platform." };
		}

		if (GooglePlayGames.PlayGamesPlatform.Instance.Client == null)
		{
			return new[] { "Client is null." };
		}

		if (!GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
		{
			return new[] { "Not logined." };
		}

		var results = new List<string>();

		foreach (var achievement in Achievements.GetAchievements())
		{
			if (string.IsNullOrEmpty(achievement.GPGSId))
			{
				results.Add(string.Format("{0} not have GPGS Id", achievement.name));
				continue;
			}

			var nativeAchievement = GooglePlayGames.PlayGamesPlatform.Instance.Client.GetAchievement(achievement.GPGSId);
			if (nativeAchievement == null)
			{
				results.Add(string.Format("{0} not have native achievement", achievement.name));
				continue;
			}

			var status = "progress";
			if (nativeAchievement.IsUnlocked)
				status = "unlocked";
			else if (!nativeAchievement.IsRevealed)
				status = "wait";

			var stepsResult = nativeAchievement.CurrentSteps == achievement.currentSteps ? null : "INCONSISTENT STEPS";
			var res = string.Format("{0}:[{1}] {2}=={3}<={4} {5}", achievement.name, status,
					nativeAchievement.CurrentSteps, achievement.currentSteps, nativeAchievement.TotalSteps,
					stepsResult ?? nativeAchievement.Name);
			results.Add(res);
		}

		return results.ToArray();
	}
}
