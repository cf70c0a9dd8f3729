/*
 * Adapts the Kakao plugin to the game's social layer. KakaoAPI supplies the login state, tokens,
 * friend lists, invites and story posts, and each Kakao user is wrapped in KakaoUserInfo so
 * callers see the shared friend and user interfaces. Friend queries chain plugin callbacks. For
 * invitable friends they add a backend call whose invited list marks friends and yields a cooldown
 * span. The current user lives in mMe, and _UserInfo holds a serialized copy of it for first-login
 * analytics. Story posts are driven by KakaoTask, which hands itself to DoKakaoStoryPost and waits
 * for its completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using ALNOMEX;
using UnityKakaoPluginNS;
using MiniJSON;

public class KakaoProvider : SocialProvider, ISocialGraph
{
	/// <summary>
	/// Read-only view over a KakaoUser. Every getter tolerates a null user and returns a fixed
	/// fallback, so the placeholder built by the user property can be used before any profile is
	/// set.
	/// </summary>
	public class KakaoUserInfo : ISocialFriend, ISocialUser
	{
		private KakaoUser mUser;

		private ISocialGraph _provider;

		public ISocialGraph provider
		{
			get
			{
				return this._provider;
			}
		}
		public long socialID
		{
			get
			{
				return (this.mUser != null) ? this.mUser.ID : -1L;
			}
		}
		public string id
		{
			get
			{
				// Uses the numeric ID when it is positive and the UUID otherwise. For example, ID
				// 0 with UUID "abc" gives "abc", while ID 42 gives "42". A null user gives "-1".
				return (this.mUser != null) ? ((this.mUser.ID <= 0L) ? this.mUser.UUID : this.mUser.ID.ToString()) : "-1";
			}
		}
		public string uuid
		{
			get
			{
				return (this.mUser != null) ? this.mUser.UUID : string.Empty;
			}
		}
		public int invitesRemaining
		{
			get
			{
				return (this.mUser != null) ? this.mUser.invitesRemaining : 0;
			}
		}
		public string firstName
		{
			get
			{
				// An empty nickname falls back to "User" plus the numeric ID, e.g. "User42". With
				// no user at all the name is "KakaoUser".
				return (this.mUser != null) ? (this.mUser.nickname.IsNullOrEmpty() ? ("User" + this.socialID) : this.mUser.nickname) : "KakaoUser";
			}
		}
		public string lastName
		{
			get
			{
				return string.Empty;
			}
		}
		public string avatarUrl
		{
			get
			{
				return (this.mUser != null) ? this.mUser.avatarURL : string.Empty;
			}
		}
		public bool hasApp
		{
			get
			{
				return this.mUser == null || this.mUser.registeredApp;
			}
		}
		public UserGender gender
		{
			get
			{
				return UserGender.Undefined;
			}
		}
		public string supportedOS
		{
			get
			{
				return (this.mUser != null) ? this.mUser.supportedOS : string.Empty;
			}
		}
		/// <summary>
		/// The only state the wrapper holds itself; GetInvitableFriends sets it on friends the
		/// backend lists as invited.
		/// </summary>
		public bool invited
		{
			get;
			set;
		}
		public KakaoUserInfo(ISocialGraph provider, KakaoUser user)
		{
            _provider = provider;
			this.mUser = user;
		}
	}

	private KakaoProvider.KakaoUserInfo mMe;
	private Action<bool> mOnLogin;
	private string _UserInfo;

	public override SocialCaps caps
	{
		get
		{
			return SocialCaps.Friends | SocialCaps.FriendsNotApp | SocialCaps.InviteSilent | SocialCaps.UploadImage | SocialCaps.Posting;
		}
	}

	public override string sex
	{
		get { return string.Empty; }
	}

	public UserGender gender
	{
		get { return UserGender.Undefined; }
	}

	public static bool IsAndroidAvailable = true;
	public static bool IsIOSAvailable = true;

	/// <summary>
	/// Created lazily around a null KakaoUser, so before a profile arrives callers get the fallback
	/// values rather than null.
	/// </summary>
	public ISocialUser user
	{
		get
		{
			if (this.mMe == null)
			{
				mMe = new KakaoProvider.KakaoUserInfo(this, null);
			}
			return mMe;
		}
	}
	public override string UserId
	{
		get
		{
			// Returns null, not empty, unless mMe wraps a user with a positive numeric ID;
			// SendFirstLoginAnalytics checks this before sending.
			return (this.mMe != null && this.mMe.socialID > 0L) ? this.mMe.id : null;
		}
	}
	public override string UserName
	{
		get
		{
			// Strips the literal "(emoji)" token from the nickname, and falls back to "KakaoUser"
			// under the same condition as UserId.
			return (this.mMe != null && this.mMe.socialID > 0L) ? this.mMe.firstName.Replace("(emoji)", string.Empty) : "KakaoUser";
		}
	}
	public override bool IsLoginedBefore
	{
		get { return true; }
	}
	public override string providerId
	{
		get { return "kakao"; }
	}
	public override ISocialGraph graph
	{
		get { return IsLogined ? (ISocialGraph)this : null; }
	}

	public bool isInviteToApplicationModal
	{
		get { return false; }
	}

	public bool multipleInvitationAvailable
	{
		get { return false; }
	}

	public bool IsKakaoStoryUser
	{
		get { return KakaoAPI.IsKakaoStoryUser; }
	}

	public void GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed)
	{
        GetFriendsInfo(type, friends => onComplete.Invoke(new List<string>(friends.Select(f => f.id))), onFailed);
	}

    /// <summary>
    /// Collects all results into one list shared by the callbacks. AppUser and Both fetch in-app
    /// friends first. Both then appends invitable friends, and if that second call fails it still
    /// completes with just the in-app friends. Any other type fetches invitable friends only.
    /// </summary>
    public void GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed)
    {
		var friendslist = new List<ISocialFriend>();
		if(type == FriendType.AppUser || type == FriendType.Both)
		{
			KakaoAPI.GetFriends(
				(friends)=>
				{
					Analytics.KakaoFriendsCountInGame(friends.Count);
					for (int i = 0; i < friends.Count; ++i)
					{
						friendslist.Add(new KakaoProvider.KakaoUserInfo(this, friends[i]));
					}
                    if (type == FriendType.Both)
                    {
                        KakaoAPI.GetInvitableFriends(
                            (invfriends) =>
                            {
                                Analytics.KakaoFriendsCountNotInGame(invfriends.Count);
                                for (int i = 0; i < invfriends.Count; ++i)
                                {
                                    friendslist.Add(new KakaoProvider.KakaoUserInfo(this, invfriends[i]));
                                }
                                onComplete.Invoke(friendslist);
                            },
                            (error)=>
                            {
                                onComplete.Invoke(friendslist);
                            }
                        );
                    }
                    else
                    {
                        onComplete.Invoke(friendslist);
                    }
				},
				onFailed);
		}
		else
		{
			KakaoAPI.GetInvitableFriends(
				(friends) =>
				{
					Analytics.KakaoFriendsCountNotInGame(friends.Count);
					for (int i = 0; i < friends.Count; ++i)
					{
						friendslist.Add(new KakaoProvider.KakaoUserInfo(this, friends[i]));
					}
					onComplete.Invoke(friendslist);
				},
				onFailed);
		}
	}

    /// <summary>
    /// Fetches invitable friends, then asks the backend for the invite list. Entries with a
    /// non-empty date_join are skipped. Of the rest, those with a social_id are counted as invited
    /// and mark friends with the same id. The earliest date_add among the kept entries sets the
    /// span: one hour plus that time minus server time. So a date_add 20 minutes before server time
    /// gives 40 minutes. With no kept entries the span starts from DateTime.MaxValue and is very
    /// large.
    /// </summary>
    public void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed)
    {
        int invitedFriendsCount = 0;

        GetFriendsInfo(FriendType.NotUseApp, (friends) =>
        {
            List<ISocialFriend> invitableFriends = new List<ISocialFriend>(friends);

            BackEndRequest.CallWithSession("friends.invitedList", null,
            (answer) =>
            {
                DateTime serverTime = DateTime.Parse(answer["time_server"].ToString());
                DateTime nearestATime = DateTime.MaxValue;
                foreach (IDictionary friend in (IList)answer["list"])
                {
                    if (friend.Contains("date_join") && !friend["date_join"].ToString().IsNullOrEmpty())
                        continue;
                    if (friend.Contains("social_id") && !friend["social_id"].ToString().IsNullOrEmpty())
                    {
                        invitedFriendsCount++;
                        invitableFriends.ForEach((fr) => { if (fr.id == friend["social_id"].ToString()) { fr.invited = true; }});
                    }
                    nearestATime = nearestATime < DateTime.Parse(friend["date_add"].ToString()) ? nearestATime : DateTime.Parse(friend["date_add"].ToString());
                }
                Analytics.KakaoFriendsCountNotInGame(invitableFriends.Count);
                onComplete(invitableFriends, invitedFriendsCount, invitableFriends.Count - invitedFriendsCount, TimeSpan.FromHours(1) + (nearestATime - serverTime));
            },
            (error) =>
            {
                onFailed("Failed to get invited friends list");
            });
        },
        (error) =>
        {
            onFailed(error);
        });
    }

    private const string INVITATION_TAMPLATE_ID = "2020"; 
	public void InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title, string[] ids)
	{
		// Exactly one id is accepted; none or several fail at once without calling the plugin.
		if(ids.Length == 0 || ids.Length > 1)
		{
			onFailed("Only individual invite available");
			return;
		}
		// The sender name comes from mMe, so a profile must already be set.
		var templateDictionary = new Dictionary<string, string>()
		{
			{ "sender_name", mMe.firstName },
			{ "tag1", "tag1" }
		};
		KakaoAPI.InviteFriend(ids[0], INVITATION_TAMPLATE_ID, templateDictionary,
			(bool success, int errCode) => 
			{
	            if (success)
	            {
	                onComplete.Invoke(new List<string> {ids[0]});
	            }
	            else
	            {
	                string err;
	                // Four specific plugin error codes map to their own text keys; any other code
	                // reports invite_error.
	                switch (errCode)
	                {
	                	case -504:
                            err = "kako_invite_error_unsupported_os";
                            break;
	                    case -530:
	                        err = "invite_failed_user_blocked";
	                        break;
	                    case -531:
	                        err = "invite_failed_monthly_limit";
	                        break;
	                    case -532:
	                        err = "invite_failed_daily_limit";
	                        break;
	                    default:
	                        err = "invite_error";
	                        break;
	                }
	                onFailed(err);
	            }
			});
	}

	public override void UserToken(Action<string> callback)
	{
		callback(KakaoAPI.GetToken());
	}

    #region Login

    public override void Initialize()
    {
        trace("Initialize()");

        IsInitialized = true;

        // Waits one frame at a time until DataCore reports all data actual and the network is
        // reachable, then ends without further action.
        PersistentGameObject.Instance.StartCoroutine(WaitForAllDataIsActual());
    }

	IEnumerator WaitForAllDataIsActual()
	{
		while (!DataCore.AllDataIsActual || Application.internetReachability == NetworkReachability.NotReachable)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	public override void OnFirstLogin()
	{
		DataCore.PlayerMadeLoginToKakao = true;

		base.OnFirstLogin();
	}

	public override void Login(Action<bool> onLogin)
	{
        trace("Login");
        // Reports failure to the callback immediately, without calling KakaoAPI or storing the
        // callback in mOnLogin.
        onLogin(false);
    }

   public void UpdateUserInfo(Action onSuccess = null, Action<string> onError = null)
   {
	}

    /// <summary>
    /// Stores the profile before raising login, so listeners see the new UserId and UserName. Story
    /// posting then stays enabled only if the user has Kakao Story.
    /// </summary>
    private void OnUserInfoSuccess(KakaoUser userInfo)
    {
		SetUserInfo(userInfo);
		trace("OnUserInfoSuccess('{0}')", _UserInfo);
        IssueOnLogin(true);

        if (!IsLoginedBefore)
        {
            OnFirstLogin();
        }

        SetEnabled(IsEnabled && IsKakaoStoryUser);
    }

	private void SetUserInfo(KakaoUser userInfo)
	{
        mMe = new KakaoUserInfo(this, userInfo);
        _UserInfo = Json.Serialize(userInfo);
	}
	private void IssueOnLogin(bool success)
	{
		trace("IssueOnLogin({0})", success);
		if (success)
		{
			IssueLoginStateChanged();
		}
		if (mOnLogin != null)
		{
			// The stored callback is cleared before it runs, so each one fires at most once even
			// if it starts another login.
			var onLogin = mOnLogin;
			mOnLogin = null;
			onLogin(success);
		}
	}

    public override void Logout()
    {
        LogoutInternal();
    }

	private void LogoutInternal()
	{
		trace("Logout");
	}

	/// <summary>
	/// When the UUID is empty, user info is fetched first; a failed fetch hides the loading
	/// indicator and shows an error popup.
	/// </summary>
	public void Unregister()
	{
		if(mMe.uuid.IsNullOrEmpty())
		{
			UpdateUserInfo(UnregisterInternal, (error) => {
				WindowsController.ShowLoading(false);
				GUIErrorPopup.ShowLoadingError();
			});
		}
		else
		{
			UnregisterInternal();	
		}
	}

	private void UnregisterInternal()
	{
		trace("Unregister");
	}

    #endregion

    public override bool IsLogined
    {
        get { return KakaoAPI.IsLoggedIn; }
    }

    protected override bool IsAvailableInternal
	{
        get { return false; }
	}

    protected override void SendFirstLoginAnalytics()
    {
        trace("SendFirstLoginAnalytics ID = {0}, Name = {1}", UserId, UserName);
        if (!string.IsNullOrEmpty(UserId))
        {
            Analytics.SocialFirstLogin("kakao", UserId, UserName, _UserInfo);
        }
    }

	private void OnEnable() {
		trace("OnEnable()");
	}

	private void OnDisable() {
		trace("OnDisable()");
	}

	/// <summary>
	/// Calls to this method, including evaluation of their arguments, are compiled out unless
	/// AQUALOG is defined.
	/// </summary>
	[Conditional("AQUALOG")]
	static void trace(string format, params object[] p)
	{
		if (p == null || p.Length == 0)
		{
            ALNOMEX.Log.Write("KakaoProvider", format);
		}
		else
		{
            ALNOMEX.Log.Write("KakaoProvider", format, p);
		}
    }

    #region Kakao Story Post
    
    public void DoKakaoStoryPost(KakaoTask task)
    {
        // A non-story user gets false through the task's onComplete without posting. Otherwise the
        // plugin reports back through the task's OnCompleteInternal.
        if (!IsKakaoStoryUser)
        {
            task.onComplete.Fire(false);
            return;
        }
        KakaoAPI.PostStory(task.templateID, task.message, task.OnCompleteInternal);
    }

    #endregion
}
