// Social provider for Apple's Game Center. Game Center exists only on Apple's platforms; on this build's
// platform (Android) the provider is unavailable and sign-in fails. Store keeps its remembered sign-in across
// a wipe of the player prefs.
using System;
using UnityEngine;

public class GameCenterProvider : SocialProvider
{
	const string LOGINED_BEFORE_KEY = "gamecenter.loginedBefore";

	public static void Store(UnityPlayerPrefsStorage prefs)
	{
		prefs.StoreInt(LOGINED_BEFORE_KEY);
	}

	public override SocialCaps caps
	{
		get { return SocialCaps.None; }
	}

	public override string providerId
	{
		get { return "gamecenter"; }
	}

	public override string UserId
	{
		get { return null; }
	}

	public override string UserName
	{
		get { return null; }
	}

	public override void UserToken(Action<string> callback)
	{
		callback(string.Empty);
	}

	public override bool IsLogined
	{
		get { return false; }
	}

	public override bool IsLoginedBefore
	{
		get { return UnityEngine.PlayerPrefs.GetInt(LOGINED_BEFORE_KEY, 0) != 0; }
	}

	protected override bool IsAvailableInternal
	{
		get { return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer; }
	}

	public override void Initialize()
	{
		base.Initialize();
		IsInitialized = true;
	}

	public override void Login(Action<bool> onLogin)
	{
		ALNOMEX.Log.Write("GameCenterProvider", "no Game Center on {0}", Application.platform);
		onLogin.Fire(false);
	}

	public override void Logout()
	{
	}

	protected override void SendFirstLoginAnalytics()
	{
	}
}
