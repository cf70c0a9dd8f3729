/*
 * Adapts a SpilGamesAPI component to the social-provider contract, acting as both the provider and
 * its own social graph. Initialize creates the API component and asks it for the current user.
 * When that user arrives it is stored and the callbacks queued by Login are fired. User and friend
 * records are wrapped in the private SocialUser class, which maps API fields onto the friend and
 * user interfaces. Tokens, logout and invitations are stubs. The AQUALOG define keeps the
 * conditional trace calls compiled in.
 */
#define AQUALOG

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SpilGamesProvider : SocialProvider, ISocialGraph {
	/// <summary>
	/// Static, so one API component serves every provider instance; only the first Initialize that
	/// passes the availability check creates it.
	/// </summary>
	static SpilGamesAPI _API;
	SpilGamesAPI.User   _User;

	public static SpilGamesAPI API {
		get { return _API; }
	}

	public SpilGamesProvider() { 
	}

	public override string providerId {
		get { return "spil"; }
	}

	public override SocialCaps caps {
		get { return SocialCaps.Friends|SocialCaps.InviteModal; }
	}

	public override ISocialGraph graph {
		get { return this; }
	}

	public override string sex {
		// Falls back to the base value until the user has been fetched.
		get { return (_User != null) ? _User.gender.ToString() : base.sex; }
	}

	public override string UserId {
		get { return (_User != null) ? _User.guid : null; }
	}

	public override string UserName {
		get { return (_User != null) ? _User.displayName : null; }
	}

	protected override bool IsAvailableInternal {
		get {
			return false;
		}
	}

	public override bool IsLogined {
		get { return _User != null; }
	}

	public override void Initialize() {
		base.Initialize();

		if (! IsAvailable) {
			trace("Initialize() Not available. Ignored");
			return;
		}
		if (_API == null) {
			trace("Initialize()");

			var go = new GameObject("SpilGamesAPI");
			_API = go.AddComponent<SpilGamesAPI>();
			GameObject.DontDestroyOnLoad(go);

			trace("Initialize() _API.GetUser");
			_API.GetUser((user) => {
				// The user is stored before the listeners fire, so handlers that read IsLogined or
				// UserId already see the logged-in state.
				_User = user;
				_LoginListeners.Fire();
			});
			
			return;
		}

		error("Initialize() already called - ignored");
	}

	public override void UserToken(Action<string> callback) {
		callback(String.Empty);
	}

	/// <summary>
	/// Collects Login callbacks made before the user arrives; in this class it is fired only from
	/// the GetUser callback.
	/// </summary>
	event Action _LoginListeners;

	/// <summary>
	/// Starts no login of its own: it answers at once if the user is known, otherwise it waits for
	/// the fetch started by Initialize and never reports false.
	/// </summary>
	public override void Login(Action<bool> onLogin) {
		if (IsLogined)
		{
			onLogin(true);
			return;
		}

		_LoginListeners += () => {
			onLogin(true);
		};
	}

	public override void Logout() {}

	protected override void SendFirstLoginAnalytics() {
		Analytics.SocialFirstLogin(providerId, UserId, UserName, String.Empty);
	}

	/// <summary>
	/// Calls to this method are compiled only when AQUALOG is defined, which the define at the top
	/// ensures.
	/// </summary>
	[System.Diagnostics.ConditionalAttribute("AQUALOG")]
	static void trace(string format, params object[] p) {
		ALNOMEX.Log.Write("SpilGamesProvider", format, p);
	}

	static void error(string format, params object[] p) {
		// The message goes through string.Format, so braces in the format must be valid
		// placeholders.
		ALNOMEX.Log.Error ("[SpilGamesProvider]: " + string.Format(format, p));
	}

	#region ISocialGraph

	public override void ShowInviteModal () {}

	ISocialUser ISocialGraph.user {
		get {
            // Returns null until the user is fetched, then lazily builds and caches a single
            // wrapper.
            if (_User == null)
            {
                return null;
            }

            if (_socialUser == null)
            {
                _socialUser = new SocialUser(_User, this);
            }

            return _socialUser;
        }
	}
    ISocialUser _socialUser;

	string ISocialGraph.providerId {
		get { return providerId; }
	}

	bool ISocialGraph.isInviteToApplicationModal {
		get { return true; }
	}

	public bool multipleInvitationAvailable {
		get { return false; }
	}

	void ISocialGraph.GetFriendsId(FriendType type, Action<IList<string>> onComplete, Action<string> onFailed) {
        // Every wrapped friend reports hasApp as true, so the "not using the app" set is always
        // empty and is returned without an API call.
        if (type == FriendType.NotUseApp) {
            onComplete.Fire<IList<string>>(new string[0]);
            return;
        }

        // Depends on _API having been created by Initialize; onFailed is not used on this path.
        _API.GetFriends((spilFriends) => {
            var result = spilFriends.Select((sf) => sf.guid).ToArray();
            onComplete.Fire<IList<string>>(result);
        });
	}

	void ISocialGraph.GetFriendsInfo(FriendType type, Action<IList<ISocialFriend>> onComplete, Action<string> onFailed) {
        if (type == FriendType.NotUseApp) {
			onComplete.Fire<IList<ISocialFriend>>(new ISocialFriend[0]);
			return;
		}

        _API.GetFriends((spilFriends) => {
            // Each call builds new wrappers; they are not cached like the current user.
            var result = spilFriends.Select((sf) => new SocialUser(sf, this)).ToArray();
            onComplete.Fire<IList<ISocialFriend>>(result);
        });
	}

	public void GetInvitableFriends(Action<IList<ISocialFriend>, int, int, TimeSpan> onComplete, Action<string> onFailed) {
		// Answers at once with an empty list, zero counts and a zero time span.
		onComplete(new List<ISocialFriend>(), 0, 0, TimeSpan.Zero);
	}

	void ISocialGraph.InviteToApplication(string message, Action<IList<string>> onComplete, Action<string> onFailed, string title, string[] ids) {
		onFailed.Fire("Not supported.");
	}

	#endregion

    private class SocialUser : ISocialFriend, ISocialUser {
        SpilGamesAPI.BaseUser _user;
        SpilGamesProvider _owner;

        public SocialUser(SpilGamesAPI.BaseUser user, SpilGamesProvider owner)
        {
            _user = user;
            _owner = owner;
        }

		public string id { get { return _user.guid; } }

		public string firstName { get { return _user.displayName; } }

		public string lastName { get { return string.Empty; } }

        public string avatarUrl
        {
            get
            {
                // A missing picture yields an empty URL, as does any ".gif" past index 0; for
                // example, "a.gif" finds ".gif" at index 1, so it returns empty. Other URLs go
                // through the proxy.
                if (string.IsNullOrEmpty(_user.pic_square) || _user.pic_square.IndexOf(".gif", StringComparison.Ordinal) > 0)
                {
                    return string.Empty;
                }

                return GameInfo.ProxyUrl(_user.pic_square);
            }
        }

		public bool hasApp { get { return true; } }

		public UserGender gender {
			// Only Male and Female map across; any other API value becomes Unknown.
			get { return (_user.gender == SpilGamesAPI.Genders.Male) ? UserGender.Male : (
					(_user.gender == SpilGamesAPI.Genders.Female) ? UserGender.Female :
					UserGender.Unknown
				); 
			}
		}
		
		public ISocialGraph provider { get { return _owner; } }
		
		/// <summary>
		/// Defaults to false; nothing in this class sets it.
		/// </summary>
		public bool invited { get; set; }
    }
}
