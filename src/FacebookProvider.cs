// Social provider for Facebook, after its sibling VkontakteProvider: sign-in through the Facebook SDK, the
// player's profile and app-using friends from the Graph API, feed posts, app requests (invitations, asking
// friends for help).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ALNOMEX;
using Facebook.Unity;

/// <summary>
/// Wraps the Facebook SDK as a SocialProvider and as the player's social graph. Initialize starts
/// the SDK and, when the SDK still holds a session, reloads the profile. Login asks for the read
/// permissions and then calls RequestUserInfo. Only when the profile has been parsed into mMe does
/// the player count as signed in, and only then are the login-state event and the Login callback
/// fired. Friend lists come from the same Graph fields as the profile. Feed and API posts report
/// through the shared TaskCompleted callback, and the app-request dialogs report through their own
/// callbacks.
/// </summary>
public class FacebookProvider : SocialProvider, ISocialGraph
{
	#region FbUserInfo

	/// <summary>
	/// One Facebook user as the Graph API describes it: the signed-in player or one of the friends.
	/// </summary>
	private class FbUserInfo : ISocialFriend
	{
		/// <summary>
		/// A missing first or last name becomes "". The avatar comes from picture.data.url, or
		/// stays null when any level of that path is missing. Any gender other than "male" or
		/// "female" becomes Undefined.
		/// </summary>
		public FbUserInfo(ISocialGraph provider, JsonObject json, bool hasApp)
		{
			this.provider = provider;
			id = json.GetString("id");
			firstName = json.GetString("first_name", string.Empty);
			lastName = json.GetString("last_name", string.Empty);
			JsonObject picture = json.GetObject("picture");
			JsonObject pictureData = picture != null ? picture.GetObject("data") : null;
			avatarUrl = pictureData != null ? pictureData.GetString("url") : null;
			string sex = json.GetString("gender", string.Empty);
			gender = sex == "male" ? UserGender.Male : sex == "female" ? UserGender.Female : UserGender.Undefined;
			this.hasApp = hasApp;
		}

		public ISocialGraph provider { get; private set; }
		public string id { get; private set; }
		public string firstName { get; private set; }
		public string lastName { get; private set; }
		public string avatarUrl { get; private set; }
		public UserGender gender { get; private set; }
		public bool hasApp { get; private set; }
		/// <summary>
		/// The only settable member. Nothing in this class sets it.
		/// </summary>
		public bool invited { get; set; }
	}

	#endregion

	/// <summary>
	/// A PlayerPrefs flag written by OnFirstLogin. Logout does not clear it, so it outlives the
	/// session.
	/// </summary>
	const string LOGINED_BEFORE_KEY = "fb.loginedBefore";
	/// <summary>
	/// Both the profile query and the friends query use these fields, so FbUserInfo parses either
	/// one the same way.
	/// </summary>
	const string USER_FIELDS = "id,first_name,last_name,name,gender,email,picture";
	/// <summary>
	/// The user_friends permission is what lets the me/friends query return anything.
	/// </summary>
	static readonly string[] READ_PERMISSIONS = { "public_profile", "email", "user_friends" };

	/// <summary>
	/// Null until the first read of IsNativeApplicationInstalled. After that the package check is
	/// not repeated during the process.
	/// </summary>
	static bool? nativeApplicationInstalled;

	FbUserInfo mMe;
	string mUserInfo;
	/// <summary>
	/// Holds the callback of the pending Login. IssueOnLogin clears it before firing, so it fires
	/// at most once.
	/// </summary>
	Action<bool> mOnLogin;

	public override SocialCaps caps
	{
		get { return SocialCaps.Friends | SocialCaps.InviteSilent | SocialCaps.Posting; }
	}

	public override string providerId
	{
		get { return "fb"; }
	}

	public static bool IsNativeApplicationInstalled
	{
		get
		{
			if (nativeApplicationInstalled == null)
			{
				nativeApplicationInstalled = checkPackageAppIsPresent("com.facebook.katana");
			}
			return nativeApplicationInstalled.Value;
		}
	}

	/// <summary>
	/// Because of the Conditional attribute, calls to this method and the evaluation of their
	/// arguments are removed unless the AQUALOG symbol is defined.
	/// </summary>
	[Conditional("AQUALOG")]
	static void trace(string format, params object[] p)
	{
		ALNOMEX.Log.Write("FacebookProvider", format, p);
	}

	#region Init / sign-in

	public override void Initialize()
	{
		trace("Initialize()");
		FB.Init(() =>
		{
			// Set inside the SDK's init callback, so the flag stays false until the SDK has
			// finished starting.
			IsInitialized = true;
			// A session kept by the SDK from an earlier run signs the player in again.
			if (FB.IsLoggedIn)
			{
				// A restored session raises only the login-state event. There is no Login callback
				// to answer here.
				RequestUserInfo(success => { if (success) IssueLoginStateChanged(); });
			}
		});
	}

	public override void Login(Action<bool> onLogin)
	{
		trace("Login");
		mOnLogin = onLogin;
		FB.LogInWithReadPermissions(READ_PERMISSIONS, result =>
		{
			// An error, or a result that leaves the SDK logged out (for example a closed dialog),
			// ends the login with false.
			if (!string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
			{
				trace("Login failed: {0}", result.Error);
				IssueOnLogin(false);
				return;
			}
			// The SDK session exists at this point, but IsLogined stays false until the profile
			// request succeeds.
			RequestUserInfo(success =>
			{
				if (success)
				{
					IssueLoginStateChanged();
				}
				IssueOnLogin(success);
			});
		});
	}

	void IssueOnLogin(bool success)
	{
		// Copying and clearing the field first means a Login started from inside the callback
		// keeps its own callback.
		var onLogin = mOnLogin;
		mOnLogin = null;
		onLogin.Fire(success);
	}

	public override void Logout()
	{
		trace("Logout");
		// Does nothing unless the profile was also loaded.
		if (IsLogined)
		{
			FB.LogOut();
			mMe = null;
			IssueLoginStateChanged();
		}
	}

	void RequestUserInfo(Action<bool> onComplete)
	{
		FB.API("me?fields=" + USER_FIELDS, HttpMethod.GET, result =>
		{
			if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
			{
				trace("RequestUserInfo failed: {0}", result.Error);
				onComplete(false);
				return;
			}
			var json = JsonObject.FromObject(result.ResultDictionary);
			// The raw profile JSON is kept only to send with the first-login analytics.
			mUserInfo = json.ToString();
			// The player's own record is always marked as having the app.
			mMe = new FbUserInfo(this, json, true);
			userEmail = json.GetString("email");
			Tracker.SetFacebookUserId(mMe.id);
			onComplete(true);
		});
	}

	public override bool IsLogined
	{
		// Both conditions are needed. An SDK session whose profile request failed does not count
		// as logged in.
		get { return FB.IsLoggedIn && mMe != null; }
	}

	public override bool IsLoginedBefore
	{
		get { return UnityEngine.PlayerPrefs.GetInt(LOGINED_BEFORE_KEY, 0) != 0; }
	}

	public override void OnFirstLogin()
	{
		UnityEngine.PlayerPrefs.SetInt(LOGINED_BEFORE_KEY, 1);
		base.OnFirstLogin();
	}

	protected override bool IsAvailableInternal
	{
		get { return GameInfo.FACEBOOK_ENABLED; }
	}

	public override string UserId
	{
		get { return mMe != null ? mMe.id : null; }
	}

	public override string UserName
	{
		// Trim removes the joining space when one name is empty, so "Ann" and "" give "Ann".
		get { return mMe != null ? (mMe.firstName + " " + mMe.lastName).Trim() : null; }
	}

	public override string sex
	{
		// Maps the gender back to the Graph API words, and to "" when the profile is missing or
		// the gender is undefined.
		get { return mMe == null ? string.Empty : mMe.gender == UserGender.Male ? "male" : mMe.gender == UserGender.Female ? "female" : string.Empty; }
	}

	public string userEmail { get; private set; }

	public override string GetUserEmail()
	{
		return userEmail;
	}

	public override void UserToken(Action<string> callback)
	{
		// An empty string means not signed in.
		var token = AccessToken.CurrentAccessToken;
		callback(token != null ? token.TokenString : string.Empty);
	}

	protected override void SendFirstLoginAnalytics()
	{
		if (!string.IsNullOrEmpty(UserId))
		{
			Analytics.SocialFirstLogin(providerId, UserId, UserName, mUserInfo);
		}
	}

	#endregion

	#region Posting

	/// <summary>
	/// One callback shared by ShowFeedDialog and API. It gets true when the SDK result has no
	/// error, and false straight away when the player is not logged in.
	/// </summary>
	public Action<bool> TaskCompleted { get; set; }

	// The feed dialog with the card's link, name, picture, caption and description.
	public void ShowFeedDialog(Dictionary<string, string> parameters)
	{
		trace("ShowFeedDialog()");
		if (!IsLogined)
		{
			TaskCompleted.Fire(false);
			return;
		}
		// A null dictionary is treated as empty, so every text field is sent as "" and both links
		// as null.
		parameters = parameters ?? new Dictionary<string, string>();
		FB.FeedShare(
			link: ToUri(parameters, "link"),
			linkName: Get(parameters, "name"),
			linkCaption: Get(parameters, "caption"),
			linkDescription: Get(parameters, "description"),
			picture: ToUri(parameters, "picture"),
			callback: result => TaskCompleted.Fire(string.IsNullOrEmpty(result.Error)));
	}

	// Posts the parameters to a Graph API path (e.g. "me/feed") without a dialog.
	public void API(Dictionary<string, string> parameters, string path)
	{
		trace("API({0})", path);
		if (!IsLogined)
		{
			TaskCompleted.Fire(false);
			return;
		}
		FB.API(path, HttpMethod.POST, result => TaskCompleted.Fire(string.IsNullOrEmpty(result.Error)), parameters);
	}

	static string Get(Dictionary<string, string> parameters, string key)
	{
		string value;
		// An absent key and a null value both give "".
		return parameters.TryGetValue(key, out value) && value != null ? value : string.Empty;
	}

	static Uri ToUri(Dictionary<string, string> parameters, string key)
	{
		Uri uri;
		// Only absolute URIs pass. An empty or relative value such as "/img.png" gives null.
		return Uri.TryCreate(Get(parameters, key), UriKind.Absolute, out uri) ? uri : null;
	}

	#endregion

	#region Requests to friends

	public static void AskForHelp(string[] friendIds, FacebookDelegate<IAppRequestResult> callback = null)
	{
		// Asking and reminding use the same text and differ only in the data tag that travels with
		// the request.
		FB.AppRequest(Localize.Text("button_ask_help"), friendIds, data: "helpFix.ask", callback: callback);
	}

	public static void RemindReceiveHelp(string[] friendIds, FacebookDelegate<IAppRequestResult> callback)
	{
		FB.AppRequest(Localize.Text("button_ask_help"), friendIds, data: "helpFix.remind", callback: callback);
	}

	#endregion

	#region ISocialGraph

	public override ISocialGraph graph
	{
		// Callers get no graph while logged out, so the ISocialGraph methods below are reached
		// through a signed-in provider.
		get { return IsLogined ? this : null; }
	}

	public ISocialUser user
	{
		get { return mMe; }
	}

	public bool isInviteToApplicationModal
	{
		get { return true; }
	}

	public bool multipleInvitationAvailable
	{
		get { return true; }
	}

	// Facebook lists only the friends who use the game; the others cannot be asked for.
	public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
	{
		// Answers with an empty list straight away, without a Graph request.
		if (type == FriendType.NotUseApp)
		{
			onComplete.Fire(new List<ISocialFriend>());
			return;
		}
		FB.API("me/friends?fields=" + USER_FIELDS, HttpMethod.GET, result =>
		{
			if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
			{
				// Falls back to "no answer" when the result has no data and no error text.
				onFailed.Fire(result.Error ?? "no answer");
				return;
			}
			var friends = new List<ISocialFriend>();
			JsonArray data = JsonObject.FromObject(result.ResultDictionary).GetArray("data");
			if (data != null)
			{
				foreach (object item in data)
				{
					// Every listed friend is marked hasApp, because me/friends returns only app
					// users.
					friends.Add(new FbUserInfo(this, JsonObject.FromObject(item, false), true));
				}
			}
			onComplete.Fire(friends);
		});
	}

	public void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed)
	{
		// Keeps the order and the failure path of GetFriendsInfo and keeps only the ids.
		GetFriendsInfo(type, friends => onComplete.Fire(friends.Select(f => f.id).ToList()), onFailed);
	}

	// The friends that may be invited, how many there are, and no wait before the next invitation.
	public void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed)
	{
		// Because it asks for NotUseApp, the list is always empty, and the two counts are 0 and 0.
		GetFriendsInfo(FriendType.NotUseApp, friends => onComplete.Fire(friends, 0, friends.Count, TimeSpan.Zero), onFailed);
	}

	// The request dialog; onComplete gets the ids the request went to.
	public void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title = null, string[] ids = null)
	{
		// A null title is sent as "".
		FB.AppRequest(message, ids, title: title ?? string.Empty, callback: result =>
		{
			if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
			{
				onFailed.Fire(result.Error ?? "no answer");
				return;
			}
			// The recipients are read from the result's "to" array. When that array is missing,
			// onComplete gets an empty list.
			JsonArray to = JsonObject.FromObject(result.ResultDictionary).GetArray("to");
			onComplete.Fire(to != null ? to.Select(id => id.ToString()).ToList() : new List<string>());
		});
	}

	#endregion
}
