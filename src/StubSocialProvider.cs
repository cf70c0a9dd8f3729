/*
 * Acts as a placeholder social provider with id "stub". It always reports itself logged in and
 * available, with an empty user id, token and name and no capabilities.
 */
using System;



public class StubSocialProvider : SocialProvider
{
	public StubSocialProvider()
	{
	}
	
	public override SocialCaps caps
	{
		get{return SocialCaps.None;}
	}

	public override string UserId
	{
		get{return string.Empty;}
	}

	public override void UserToken (Action<string> callback)
	{
		callback(string.Empty);
	}
	public override string UserName
	{
		get{return string.Empty;}
	}

	public override string providerId
	{
		get {return "stub";}
	}

	/// <summary>
	/// Raises the login-state event before reporting success. Logout also raises it, even though
	/// IsLogined stays true.
	/// </summary>
	public override void Login(Action<bool> onLogin)
	{
		IssueLoginStateChanged();
		onLogin.Fire(true);
	}
	
	protected override void SendFirstLoginAnalytics()
	{}
	
	public override void Logout()
	{
		IssueLoginStateChanged();
	}
	
	public override bool IsLogined
	{
		get{return true;}
	}
	
	protected override bool IsAvailableInternal
	{
		get{return true;}
	}
	public override void Initialize()
	{
		base.Initialize();
		IsInitialized = true;
	}
}
