/*
 * Adapts the OK SDK to the game's social layer; on WebGL this happens only when the launch data
 * names provider "ok". Initialize fetches the current user once. Until that reply arrives,
 * _InitializeCompleteHandler is a non-null delegate that Login appends to, and being initialized
 * also counts as being logged in. Friend queries resolve id lists first and then fetch profiles.
 * Image upload chains a permission request, the upload and a photo post.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using ALNOMEX;

public class OdnoklassnikiProvider : SocialProvider, ISocialGraph
{
	/// <summary>
	/// Profile fields requested for both the current user and friends; OKUser reads exactly these
	/// keys.
	/// </summary>
	private static readonly SocialPlugins.OKSdk.UserInfoFields[] _OKUserFields = new[]
	{
		SocialPlugins.OKSdk.UserInfoFields.uid,
		SocialPlugins.OKSdk.UserInfoFields.first_name,
		SocialPlugins.OKSdk.UserInfoFields.last_name,
		SocialPlugins.OKSdk.UserInfoFields.pic_1,
		SocialPlugins.OKSdk.UserInfoFields.gender,
		SocialPlugins.OKSdk.UserInfoFields.name,
	};

	/// <summary>
	/// Profile built from one SDK user object. Gender "male" or "female" maps to the enum and any
	/// other value maps to Undefined, while genderOK keeps the raw string for the sex property.
	/// </summary>
	private class OKUser : ISocialFriend
		, ISocialUser
	{
		private ISocialGraph _provider;

		public OKUser(ISocialGraph provider, JSONClass json, bool hasApp)
		{
			this._provider = provider;
			this.id = json["uid"];
			this.firstName = json["first_name"];
			this.lastName = json["last_name"];
			this.avatarUrl = GameInfo.ProxyUrl(json["pic_1"]);
			this.genderOK = json["gender"];
			this.gender = (this.genderOK == "male")
				? UserGender.Male
				: (this.genderOK == "female") ? UserGender.Female : UserGender.Undefined;
			this.name = json["name"];
			this.hasApp = hasApp;
		}

		public string id { get; private set; }
		public string firstName { get; private set; }
		public string lastName { get; private set; }
		public string avatarUrl { get; private set; }
		public bool hasApp { get; private set; }
		public string genderOK { get; private set; }
		public string name { get; private set; }
		public UserGender gender { get; private set; }
		public bool invited { get; set; }

		ISocialGraph ISocialFriend.provider
		{
			get { return this._provider; }
		}
	}

	private Action _InitializeCompleteHandler;
	private OKUser _user;

	public OdnoklassnikiProvider()
	{
		
	}

	public override void Initialize()
	{
		Trace("Initialize()");
		if(!GameInfo.isWebGL || WebGLPlugin.initialData.providerId == "ok")
		{
			// Once a fetch has succeeded, repeat calls do nothing.
			if(IsInitialized)
			{
				Trace("Already initialized - skipped");
				return;
			}

			// This empty delegate marks a fetch in progress; Login checks it for null to decide
			// whether to queue its callback.
			_InitializeCompleteHandler = () =>
				{
				};
			SocialPlugins.OKSdk.GetCurrentUser(
				_OKUserFields,
				(JSONNode json) =>
					{
						// The current user is always flagged as having the app.
						_user = new OKUser(this, json.AsObject, true);
						IsInitialized = true;
						_InitializeCompleteHandler();
						// Cleared after it runs, so later Login calls see IsInitialized instead.
						// On an error the handler is also run, and queued logins are reported as failed.
						_InitializeCompleteHandler = null;
					},
				(SocialPlugins.OKSdk.ErrorInfo error) =>
				{
					Trace("GetCurrentUser error: " + error);
					var handler = _InitializeCompleteHandler;
					_InitializeCompleteHandler = null;
					if (handler != null)
						handler();
				}
			);
		}
		else
		{
			Trace("Is not OK WebGL - initialization skipped");
		}
	}

	public override string providerId
	{
		get { return "ok"; }
	}

	public override SocialCaps caps
	{
		get { return SocialCaps.Friends | SocialCaps.FriendsNotApp | SocialCaps.InviteModal | SocialCaps.UploadImage | SocialCaps.Posting; }
	}

	public override ISocialGraph graph
	{
		get { return this; }
	}

	public override string sex
	{
		get { return (_user != null) ? _user.genderOK : base.sex; }
	}

	public override string UserId
	{
        // Returns an empty string, not null, before the profile loads.
        get { return _user != null ? _user.id : string.Empty; }
	}

	public override string UserName
	{
		get
		{
			return (_user != null) ? _user.name : string.Empty;
		}
	}

	protected override bool IsAvailableInternal
	{
		get { return false; }
	}

	public override bool IsLogined
	{
		get { return this.IsInitialized; }
	}

	public override void Login(Action<bool> onLogin)
	{
		// Already initialized reports true at once. With no fetch pending, Login logs an error and
		// reports false.
		if(IsInitialized)
		{
			onLogin.Fire(true);
		}
		else
		{
			if(_InitializeCompleteHandler == null)
			{
				Error("Cannot Login before Initialize()");
				onLogin.Fire(false);
			}
			else
			{
				// The login is deferred until the pending GetCurrentUser completes, and then
				// reported as whether it succeeded.
				_InitializeCompleteHandler += () =>
					{
						onLogin(IsInitialized);
					};
			}
		}
	}

	public override void Logout()
	{

	}

	public override void UserToken(Action<string> callback)
	{
		callback("dont_know_what_to_pass_here");
	}

	protected override void SendFirstLoginAnalytics()
	{
		Analytics.SocialFirstLogin("ok", UserId, UserName, string.Empty);
	}

	#region Graph

    public ISocialUser user
    {
        get { return _user; }
    }

    public bool isInviteToApplicationModal
    {
        get { return true; }
    }

    public bool multipleInvitationAvailable
    {
        get { return false; }
    }

    public void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed)
	{
		var failAction = new Action<SocialPlugins.OKSdk.ErrorInfo>((SocialPlugins.OKSdk.ErrorInfo error) => {
			FailAction("GetFriendsId", error, onFailed);
		});

		// AppUser asks for app friends and Both asks for all friends. Any other type removes app
		// friends from all friends, e.g. all {a, b, c} with app {b} gives {a, c}.
		switch (type)
		{
		case FriendType.AppUser:
			SocialPlugins.OKSdk.GetAppFriends(
				(ids) => {
					onComplete(ids);
				},
				failAction);
			break;
		case FriendType.Both:
			SocialPlugins.OKSdk.GetFriends(
				(ids) => {
					onComplete(ids);
				},
				failAction);
			break;
		default:
			SocialPlugins.OKSdk.GetFriends(
				(all_ids) => {
					SocialPlugins.OKSdk.GetAppFriends(
						(app_ids) => {
							var not_app_ids = all_ids.ToList();
							app_ids.ForEach((i) => not_app_ids.Remove(i));
							onComplete(not_app_ids);
						},
						failAction);
				},
				failAction);
			break;
		}
	}

    public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
	{
		// Shared last step: fetches profiles for the ids and sets hasApp from the predicate, with
		// failures routed through FailAction.
		var getUsersAction = new Action<IList<string>, Func<string, bool>>((ids, hasAppPredicate) =>
		{
			SocialPlugins.OKSdk.GetUsers(
				ids,
				_OKUserFields,
				(json) => {
					Trace("OKSdk.GetUsers json=" + (string)json);
					var users = new List<ISocialFriend>();
					foreach (JSONClass user in json.AsArray)
					{
						users.Add(new OKUser(this, user, hasAppPredicate((string)user["uid"])));
					}
					onComplete(users);
				},
				(error) =>
				{
					FailAction("GetFriendsInfo", error, onFailed);
				});
		});
        
        GetFriendsId(
			type, 
			(ids) => {
				// Both needs a second id query to learn which friends use the app. AppUser marks
				// every profile as having the app, and other types mark none.
				switch (type)
				{
				case FriendType.Both:
					GetFriendsId(
						FriendType.AppUser, 
						(app_ids) => getUsersAction(ids, id => app_ids.Contains(id)),
						onFailed);
					break;
				default:
					getUsersAction(ids, id => type == FriendType.AppUser);
					break;
				}
			} ,
			onFailed);
	}

	public void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed)
	{
		// Completes at once with an empty list, zero counts and a zero span.
		onComplete(new List<ISocialFriend>(), 0, 0, TimeSpan.Zero);
	}

	public void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title = null, string[] ids = null)
	{
		throw new NotImplementedException("Not supported for WebGL");
	}
	#endregion Graph
	
	#region Post
	public override void ShowInviteModal()
	{
		
	}
	
	public override void UploadImage(UnityEngine.Texture2D image, ALNOMEX.AsyncCallback callback = null, string fileName = "ScreenShot.png")
	{
		// With no callback given (its parameter defaults to null), the results go to one that does nothing.
		if (callback == null) callback = new ALNOMEX.AsyncCallback(null);
		// Each stage must succeed before the next one runs. A denied permission or a null upload
		// commit calls Fail, and the post's own result goes to Succeed or Fail.
		SocialPlugins.OKSdk.RequestPermissions(
			SocialPlugins.OKSdk.Permissions.PHOTO_CONTENT, 
			(granted) => {
				if (!granted)
				{
					callback.Fail();
					return;
				}
				SocialPlugins.OKSdk.UploadImage(
					image, 
					(commit) => {
						if(commit == null)
						{
							callback.Fail();
							return;
						}
						Trace("OKSdk.PostMediatopic...");
						SocialPlugins.OKSdk.PostMediatopic(
							new SocialPlugins.OKSdk.MediaItem[] 
							{
								new SocialPlugins.OKSdk.MediaPhoto
								{
									list = new SocialPlugins.OKSdk.MediaPhoto.Item[]
									{
										new SocialPlugins.OKSdk.MediaPhoto.Commit
										{
											value = commit.token
										}
									}
								}
							},
							callback.Succeed,
							callback.Fail);
					},
					"Aquapolis"
				);
			});	
	}
	#endregion Post

	#region Logging
	
	/// <summary>
	/// Logs under the given scope name, then hands the error text to the caller's failure callback.
	/// </summary>
	private void FailAction(string scopeName, SocialPlugins.OKSdk.ErrorInfo error, Action<string> failCallback)
	{
		Trace("{0} error: {1}", scopeName, error);
		failCallback.Fire(error.ToString());
	}

	[Conditional("AQUALOG")]
	private static void Trace(string format, params object[] p)
	{
		if (p == null || p.Length == 0)
			Log.Write("OdnoklassnikiProvider", format);
		else
			Log.Write("OdnoklassnikiProvider", format, p);
	}

	/// <summary>
	/// Unlike Trace, this method is not conditional, so errors are logged in every build.
	/// </summary>
	private static void Error(string format, params object[] p)
	{
		if (p == null || p.Length == 0)
			Log.Error("OdnoklassnikiProvider", format);
		else
			Log.Error("OdnoklassnikiProvider", format, p);
	}

	#endregion Logging
}
