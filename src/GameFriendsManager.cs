/*
 * Keeps a cached list of the player's game friends, gathered from several social networks and
 * joined with the player's own profile and a bot friend. It also wraps the backend calls for
 * asking friends to help repair a broken building, receiving that help, holiday gifts, bonuses and
 * invites. GetGameFriends runs a coroutine on a lazily created singleton. The coroutine waits for
 * the session and scene, loads the profile, asks each logged-in provider for app-using friends
 * through a five-minute social cache and "friends.info", merges the results, appends the bot and
 * the player, and sorts by rating. Freshness is tracked per provider with a 60-second window, and
 * InvalidateAll, login changes and help counter changes reset it. Received help is queued so that
 * one "friends.helpFix.receive" request runs at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using ALNOMEX;

public class GameFriendsManager : MonoBehaviour
{
	/// <summary>
	/// Minimum gap between two help reminders; CanRemindHelp compares it with the stamp stored in
	/// DataCore.
	/// </summary>
	public static readonly TimeSpan REMIND_HELP_TIMEOUT = TimeSpan.FromDays(1);

	private static GameFriendsManager mInstance = null;
	/// <summary>
	/// The first access creates the component on the persistent object and subscribes the static
	/// handlers to counter changes and to each provider's login state. The subscriptions sit inside
	/// the null check, so they are made once per created instance.
	/// </summary>
	public static GameFriendsManager Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = PersistentGameObject.GetOrAddComponent<GameFriendsManager>();
				ServerCounters.CounterChanged += ServerCounters_CounterChanged;
				// Ids must be assigned before the loop, because each entry resolves its provider
				// from its id; entries whose provider is null get no login handler.
				UpdateProviderIdOrder();
				foreach (var p in providerDatas)
				{
					if (p.provider == null)
						continue;
					var provider = p.provider;
					provider.LoginStateChanged += provider_LoginStateChanged;
				}
			}
			return mInstance;
		}
	}

	/// <summary>
	/// A login or logout on any provider changes which friend sources exist, so every cache is
	/// dropped.
	/// </summary>
	private static void provider_LoginStateChanged(SocialProvider provider)
	{
		InvalidateAll();
	}
	
	/// <summary>
	/// Only counters accepted by IsFriendHelpCounter react. They drop the user profile and mark
	/// every provider stale, but unlike InvalidateAll they keep gameFriends and the social cache,
	/// so the next GetGameFriends rebuilds from fresh server data.
	/// </summary>
	private static void ServerCounters_CounterChanged(string name, int value)
	{
		if (IsFriendHelpCounter(name))
		{
			InvalidateUserProfile();
			foreach (var p in providerDatas)
				p.isUpToDate = false;
		}
	}

	/// <summary>
	/// Warms the social cache for the Facebook and VK providers with all friends; both callbacks
	/// are null, so the results only land in cachedSocialFriends.
	/// </summary>
	public static void PreloadSocialFriends()
	{
		Core.UseSocialManager();
		GetSocialFriends(Core.SocialManager.GetProvider<FacebookProvider>(), FriendType.Both, null, null);
		GetSocialFriends(Core.SocialManager.GetProvider<VkontakteProvider>(), FriendType.Both, null, null);
	}

#region Debug menu
	[DebugMenu("Social/Friends", "Ask Friend Remove")]
	public static void DebugMenu_AskFriendRemove()
	{
		helpFix_Remove();
	}
	
	/// <summary>
	/// Social ids handed to the two Facebook debug dialogs below.
	/// </summary>
	static string[] test_fb_id = new string[] { "100000000000001", "100000000000002", "100000000000003", "100000000000004", "100000000000005" };
	
	[DebugMenu("Social/Friends", "FB: Ask TESTERS for Help")]
	public static void DebugMenu_FBAskForHelp()
	{
		// The callback logs the result through Log.Error whether the dialog succeeded or not.
		FacebookProvider.AskForHelp(test_fb_id, (result) => {
			Log.Error("Ask: Error '{0}' RawResult '{1}'", result.Error, result.RawResult);
		});
	}
	
	[DebugMenu("Social/Friends", "FB: Remind TESTERS receive Help")]
	public static void DebugMenu_FBRemindReceiveHelp()
	{
		FacebookProvider.RemindReceiveHelp(test_fb_id, (result) => {
			Log.Error("Remind: Error '{0}' RawResult '{1}'", result.Error, result.RawResult);
		});
	}

	[DebugMenu("Social/Friends", "Reset Already Helped")]
	public static void DebugMenu_ResetAlreadyHelped()
	{
		// Each debug action closes all windows and shows the loading indicator; both the success
		// and the failure callback hide it again.
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		BackEndRequest.CallWithSession("test.helpFix.clearHelps", null, (result) => {
			HideLoading();
		}, (_) => {
			HideLoading();
		});
	}

	[DebugMenu("Social/Friends", "Make Friend Helped Me")]
	public static void DebugMenu_MakeFriendHelpedMe()
	{
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		GetGameFriends((friends) => {
			// The lambda reads the static gameFriends rather than its argument; it sends every
			// entry that is neither the player nor marked as not in game.
			var uids = new List<string>(gameFriends.Where(gf => !gf.isMe() && !gf.isNotInGame()).Select(gf => gf.id));
			BackEndRequest.CallWithSession("test.helpFix.helpFriends", new { uids = uids }, (result) => {
				InvalidateAll();
				HideLoading();
			}, (_) => {
				HideLoading();
			});
		}, HideLoading);
	}

	[DebugMenu("Social/Friends", "Set My Help Taken")]
	public static void DebugMenu_SetMyHelpTaken()
	{
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		BackEndRequest.CallWithSession("test.helpFix.setHelpsReceive", null, (result) => {
			InvalidateAll();
			HideLoading();
		}, (_) => {
			HideLoading();
		});
	}

	[DebugMenu("Social/Friends/AdminBonus", "Coins")]
	public static void DebugMenu_AdminBonusCoins()
	{
		DebugMenu_AdminBonus("money", 100);
	}

	[DebugMenu("Social/Friends/AdminBonus", "Rubies")]
	public static void DebugMenu_AdminBonusRubies()
	{
		DebugMenu_AdminBonus("rubies", 10);
	}

	[DebugMenu("Social/Friends/AdminBonus", "Xp")]
	public static void DebugMenu_AdminBonusXp()
	{
		DebugMenu_AdminBonus("exp", 50);
	}

	[DebugMenu("Social/Friends/AdminBonus", "Holiday")]
	public static void DebugMenu_AdminBonusHoliday()
	{
		DebugMenu_AdminBonus("holiday_money", 5);
	}

	/// <summary>
	/// On success OnAddedBonus hides the indicator and drops the cached profile, so the next
	/// profile request reads the new balance.
	/// </summary>
	static void DebugMenu_AdminBonus(string type, int amount)
	{
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		BackEndRequest.CallWithSession( "test.events.addBonusSystem", new {type=type, amount=amount},
		(result) => {
			OnAddedBonus();
		}, (_) => {
			HideLoading();
		});
	}

	[DebugMenu("Social/Friends", "Invite Bonus")]
	public static void DebugMenu_InviteBonus()
	{
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		GetGameFriends((friends) => {
			HideLoading();
			// Picks one random friend, leaving out the player, the bot and entries not in game;
			// with none left it only logs.
			var gfriends = new List<IGameFriend>(gameFriends.Where(gf => !gf.isMe() && !gf.isBot() && !gf.isNotInGame()));
			IGameFriend fr;
			if (gfriends.TryGetRandomElement(out fr))
			{
				log("DebugMenu_InviteBonus found game friend:" + fr.firstName);
				BackEndRequest.CallWithSession( "test.events.addBonusInvite", new {type="rubies",amount=5,friend=fr.id},
				(result) => {
					HideLoading();
					InvalidateAll();
				}, (_) => {
					HideLoading();
				});
			}
			else
			{
				log("DebugMenu_InviteBonus NO GAME FRIEND");
			}

		}, HideLoading);
	}
	
	[DebugMenu("Social/Friends", "Try Show Bot Ask", true)]
	public static void DebugMenu_TryShowBotAsk()
	{
		GUIWndBotAsk.TryShow(null);
	}
	
	[DebugMenu("Social/Friends", "Reset Help Remind", true)]
	public static void DebugMenu_ResetHelpRemind()
	{
		// Setting the stamp to DateTime.MinValue makes CanRemindHelp true at once.
		DataCore.Instance.RemindHelpStamp = DateTime.MinValue;
	}
	
	[DebugMenu("Social/Friends/Holiday", "Reset Already Gave", false)]
	public static void DebugMenu_ResetAlreadyGave()
	{
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		BackEndRequest.CallWithSession("test.holiday.clearHelps", null, (result) => {
			HideLoading();
		}, (_) => {
			HideLoading();
		});
	}
	
	[DebugMenu("Social/Friends/Holiday", "Make Friend Gave Me", false)]
	public static void DebugMenu_MakeFriendGaveMe()
	{
		WindowsController.Instance.CloseAllWindows();
		ShowLoading();
		GetGameFriends((friends) => {
			var uids = new List<string>(gameFriends.Where(gf => !gf.isMe() && !gf.isNotInGame()).Select(gf => gf.id));
			BackEndRequest.CallWithSession("test.holiday.helpFriends", new { uids = uids }, (result) => {
				InvalidateAll();
				HideLoading();
			}, (_) => {
				HideLoading();
			});
		}, HideLoading);
	}

	/// <summary>
	/// The getter always returns false and the setter ignores its value, so the simulated branches
	/// in holiday_Receive, holiday_Give and GetBotFriend are not taken.
	/// </summary>
	public static bool DebugMenu_HolidayGiftTest
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	static void OnAddedBonus()
	{
		HideLoading();
		InvalidateUserProfile();
	}

	static void ShowLoading()
	{ WindowsController.ShowLoading(true); }
	static void HideLoading()
	{ WindowsController.ShowLoading(false); }

#endregion

	/// <summary>
	/// True once more than REMIND_HELP_TIMEOUT has passed since the last request or reminder; a
	/// stamp at 10:00 UTC gives true only after 10:00 UTC the next day.
	/// </summary>
	public static bool CanRemindHelp
	{
		get
		{
			return DataCore.Instance.RemindHelpStamp + REMIND_HELP_TIMEOUT < DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Fixes the five slots in the order fb, vk, ok, spil, stub. This order decides which provider
	/// PreferedLoginedProvider prefers and which copy of a duplicate friend survives merging.
	/// Re-setting an unchanged id leaves the freshness flag alone, so repeated calls are cheap.
	/// </summary>
	private static void UpdateProviderIdOrder()
	{
		providerDatas[0].providerId = "fb";
		providerDatas[1].providerId = "vk";
		providerDatas[2].providerId = "ok";
		providerDatas[3].providerId = "spil";
		providerDatas[4].providerId = "stub";
	}

	/// <summary>
	/// Если все активные провайдеры обновили свои списки друзей
	/// </summary>
	private static bool isProviderDatasUpToDate
	{
		get
		{
			// A missing list counts as stale even when every provider entry is fresh, so
			// InvalidateAll always forces a rebuild.
			if (gameFriends == null)
				return false;
			for (int i = 0; i < providerDatas.Length; i++)
			{
				if (!providerDatas[i].isUpToDate)
					return false;
			}
			return true;
		}
	}

	public static SocialProvider PreferedLoginedProvider
	{
		// Returns the first logged-in provider in slot order; with vk and ok both logged in, vk
		// wins. Returns null when none is logged in.
		get
		{
			UpdateProviderIdOrder();
			foreach (var p in providerDatas)
			{
				var provider = p.provider;
				if (provider.IsLogined)
				{
					return provider;
				}
			}
			return null;
		}
	}

	public static bool isAvailable
	{
		get
		{
			// False without network or an open session; otherwise true as soon as any provider in
			// the slots is logged in.
			if (Application.internetReachability == NetworkReachability.NotReachable || !UserNetworkSessionController.IsSessionStarted)
			{
				return false;
			}
			UpdateProviderIdOrder();
			foreach (var p in providerDatas)
			{
				if (p.provider.IsLogined)
				{
					return true;
				}
			}

			return false;
		}
	}


	/// <summary>
	/// "HelpFix_Helps" always counts; "Holiday_Givers" counts only while holiday gifts are enabled.
	/// </summary>
	public static bool IsFriendHelpCounter(string name)
	{
		bool isHelpersCounter = (name == "HelpFix_Helps");
		if (!isHelpersCounter && HolidayEvent.isGiftsEnabled)
			isHelpersCounter = (name == "Holiday_Givers");
		return isHelpersCounter;
	}

	/// <summary>
	/// While a count is running, further calls return at once and their onResult is never invoked.
	/// </summary>
	static bool updatingNewMarker = false;
	/// <summary>
	/// Counts friends that need the player's attention, using the profile and the friend list. If
	/// either load fails, onFail sums the server counters instead: 3 helps plus 2 holiday givers,
	/// with gifts enabled, gives 5.
	/// </summary>
	public static void GetFriendsHelpCount(Action<int> onResult)
	{
		if (updatingNewMarker)
			return;
		updatingNewMarker = true;
		Action onFail = () => {
			int helpers = ServerCounters.GetCounter("HelpFix_Helps");
			if (HolidayEvent.isGiftsEnabled)
				helpers += ServerCounters.GetCounter("Holiday_Givers");

			onResult.Fire(helpers);
			updatingNewMarker = false;
		};
		
		UserProfile.Request(profile => {
			var inviteBonuses = profile.inviteBonuses;
			
			GetGameFriends((gFriends) =>
			{
				int helpers = 0;
				foreach (var friend in gFriends)
				{
					// A friend counts once even when several conditions hold: an invite bonus from
					// them, help or a gift received, a help request, or a wish for a gift.
					if (inviteBonuses.Any(b => b.uid == friend.id) || friend.helpedYou > 0 || (HolidayEvent.isGiftsEnabled && friend.gaveYou > 0) || 
						friend.helpStatus == GameFriendHelpStatuses.Help || (HolidayEvent.isGiftsEnabled && friend.wantHolidayGift))
						++helpers;
				}
				onResult.Fire(helpers);
				updatingNewMarker = false;
			}, onFail);
		}, onFail, false);
	}

	/// <summary>
	/// Holds the data shared by every kind of friend entry. stamp is taken at construction, and
	/// isExpaired turns true after DATA_EXPAIR_INTERVAL or when forced.
	/// </summary>
	abstract class BaseGameFriend
	{
		DateTime stamp;
		bool forceExpaired = false;

		public BaseGameFriend(string buildingId, GameFriendHelpStatuses helpStatus,
			string socialProviderId, string socialId, string firstName, string lastName, string avatarUrl, 
			List<string> badges = null, UserGender gender = UserGender.Undefined, ISocialFriend socialFriend=null)
		{
			this.buildingId = buildingId;
			this.helpStatus = helpStatus;
			this.gender = gender;
			this.socialProviderId = socialProviderId;
			this.socialId = socialId;
			this.firstName = firstName;
			this.lastName = lastName;
			this.avatarUrl = avatarUrl;
			stamp = DateTime.UtcNow;
			this.badges = badges;
			this.socialFriend = socialFriend;
		}

		public string buildingId { get; private set; }
		public GameFriendHelpStatuses helpStatus { get; set; }
		public UserGender gender { get; private set; }
		public bool wantHolidayGift { get; set; }
		public int helpedYou { get; set; }
		public int gaveYou { get; set; }

		public abstract string id { get; }
		
		public string socialProviderId { get; private set; }
		public string socialId { get; private set; }
		public string firstName { get; private set; }
		public string lastName { get; private set; }
		public string avatarUrl { get; private set; }

		public List<string> badges { get; private set; }

		public abstract int xp { get; set; }

		public abstract int coins { get; }

		public ISocialFriend socialFriend { get; private set; }

		public virtual bool isExpaired
		{
			get
			{
				// An entry created at 12:00:00 UTC reports expired from just after 12:01:00, or at
				// once when forceExpaired is set.
				return forceExpaired || DateTime.UtcNow > stamp + DATA_EXPAIR_INTERVAL;
			}
			set
			{
				forceExpaired = value;
			}
		}
	}

	/// <summary>
	/// Friend entry whose game id, xp and coins are held in fields; only xp can be changed later.
	/// </summary>
	class GameFriend : BaseGameFriend, IGameFriend
	{
		private string mId;
		private int mXp;
		private int mCoins;

		public GameFriend(string id, int xp, int coins, string buildingId, GameFriendHelpStatuses helpStatus,
			string socialProviderId, string socialId, string firstName, string lastName, string avatarUrl, List<string> badges, UserGender gender, ISocialFriend socialFriend=null)
			: base(buildingId, helpStatus,
				socialProviderId, socialId, firstName, lastName, avatarUrl, badges, gender, socialFriend)
		{
			this.mId = id;
			this.mXp = xp;
			this.mCoins = coins;
		}

		public override string id
		{
			get
			{
				return mId;
			}
		}
		
		public override int xp
		{
			get
			{
				return mXp;
			}
			set
			{
				mXp = value;
			}
		}
		
		public override int coins
		{
			get
			{
				return mCoins;
			}
		}
	}

	/// <summary>
	/// The player's own entry. id, xp and coins read through to the UserProfile, so writing xp
	/// writes profile.exp, and the entry also counts as expired once the profile is no longer
	/// valid.
	/// </summary>
	class UserGameFriend : BaseGameFriend, IGameFriend
	{
		public UserGameFriend(UserProfile profile, string buildingId, GameFriendHelpStatuses helpStatus,
			string socialProviderId, string socialId, string firstName, string lastName, string avatarUrl, List<string> badges, UserGender gender)
			: base(buildingId, helpStatus,
				socialProviderId, socialId, firstName, lastName, avatarUrl, badges, gender)
		{
			this.profile = profile;
		}

		public UserProfile profile { get; private set; }

		public override string id
		{
			get
			{
				return profile.uid;
			}
		}
		
		public override int xp
		{
			get
			{
				return profile.exp;
			}
			set
			{
				profile.exp = value;
			}
		}
		
		public override int coins
		{
			get
			{
				return profile.money;
			}
		}

		public override bool isExpaired
		{
			get
			{
				return base.isExpaired || !profile.isValid;
			}
			set
			{
				base.isExpaired = value;
			}
		}
	}

	/// <summary>
	/// Freshness window shared by friend entries and provider entries.
	/// </summary>
	public static readonly TimeSpan DATA_EXPAIR_INTERVAL = TimeSpan.FromSeconds(60);

	/// <summary>
	/// One slot per social provider. The provider is looked up by id on every access, and the slot
	/// holds that provider's last friend list and fetch time.
	/// </summary>
	class ProviderDataEntry
	{
		private bool mIsUpToDate;
		public bool isUpToDate
		{
			get
			{
				// A list that does not match the login state (logged in without a list, or logged
				// out with one) is stale. A logged-out provider without a list is always fresh; a
				// logged-in one is fresh only when flagged and within 60 seconds of updateStamp.
				if ((provider.IsLogined && friends == null) || (!provider.IsLogined && friends != null))
					return false;
				return !provider.IsLogined || (mIsUpToDate && DateTime.UtcNow < updateStamp + DATA_EXPAIR_INTERVAL);
			}
			set
			{
				mIsUpToDate = value;
			}
		}

		private string mProviderId;
		public string providerId
		{
			set
			{
				// Assigning a different id marks the slot stale, so a slot given a new provider is
				// fetched again.
				if (value != mProviderId)
				{
					mProviderId = value;
					isUpToDate = false;
				}
			}
			get
			{
				return mProviderId;
			}
		}
		public SocialProvider provider
		{
			get
			{
				return Core.SocialManager.GetProvider(providerId);
			}
		}

		public System.DateTime updateStamp;
		private IList<IGameFriend> mFriends;

		public IList<IGameFriend> friends
		{
			set
			{
				// A non-null list stamps the time and marks the slot fresh; assigning null leaves
				// the flag, but the getter still reports stale while the provider is logged in.
				mFriends = value;
				if (value != null)
				{
					updateStamp = DateTime.UtcNow;
					isUpToDate = true;
				}
			}
			get
			{
				return mFriends;
			}
		}
	}

	/// <summary>
	/// Five slots, matching the indices filled in by UpdateProviderIdOrder.
	/// </summary>
	static ProviderDataEntry[] providerDatas = new ProviderDataEntry[] { new ProviderDataEntry(), new ProviderDataEntry(), new ProviderDataEntry(), new ProviderDataEntry(), new ProviderDataEntry() };

	/// <summary>
	/// Drops the profile, the friend list, every provider slot and the social cache. It also clears
	/// both busy flags, so coroutines waiting on them in GetGameFriendsIterator or
	/// GetUserProfileInternal can go on.
	/// </summary>
	public static void InvalidateAll()
	{
		InvalidateUserProfile();
		gameFriends = null;
		foreach (var p in providerDatas)
			p.isUpToDate = false;
		cachedSocialFriends.Clear();
		if (mInstance != null)
		{
			mInstance.isUpdatingUserProfile = false;
			mInstance.isUpdatingGameFriends = false;
		}
	}

	private bool mIsUpdatingUserProfile = false;
	/// <summary>
	/// Works as a busy flag for GetUserProfileInternal; every change is logged.
	/// </summary>
	private bool isUpdatingUserProfile
	{
		get
		{
			return mIsUpdatingUserProfile;
		}
		set
		{
			mIsUpdatingUserProfile = value;
			log("isUpdatingUserProfile=" + value);
		}
	}

	/// <summary>
	/// Static caches shared by all methods; gameFriends is null until the first build and after
	/// each InvalidateAll.
	/// </summary>
	private static UserGameFriend userProfile = null;
	private static List<IGameFriend> gameFriends;

	private static void log(string message)
	{
		Log.Write("GameFriendsManager", message);
	}

	private static void logFail(string message)
	{
		Log.Error("[GameFriendsManager] FAILED: " + message);
	}

	/// <summary>
	/// Fails at once when the provider id is unknown. Otherwise it sends the provider's user id as
	/// both social_id and uid, together with the name taken from the provider's graph.
	/// </summary>
	private static void RelateUserWithSocialAccount(string providerId, Action onSucceeded, Action onFailed)
	{
		var provider = Core.SocialManager.GetProvider(providerId);
		if (provider == null)
		{
			onFailed.Fire();
			return;
		}

		BackEndRequest.CallWithSession("social.relateAccount",
		               new { network = providerId, social_id = provider.UserId, uid = provider.UserId,
					first_name = provider.graph.user.firstName, last_name = provider.graph.user.lastName },
		(result) => {
			log("social.relateAccount");
			onSucceeded.Fire();
		}, (_) => {
			logFail("social.relateAccount");
			onFailed.Fire();
		});
	}

	public static void GetUserProfile(bool forceUpdate, Action<IGameFriend> onSucceeded, Action onFailed)
	{
		// forceUpdate only matters when a profile is cached; either way the internal routine
		// requests the profile again and builds a new userProfile.
		if (userProfile != null && forceUpdate)
		{
			InvalidateUserProfile();
		}

		Instance.StartCoroutine(GetUserProfileInternal(() =>
			{
				onSucceeded.Fire(userProfile as IGameFriend);
			},
			() =>
			{
				onFailed.Fire();
			}));
	}

	/// <summary>
	/// Called for its side effect: loading the profile rebuilds CurrentAskFriendData. The friend
	/// object is discarded, and onSucceeded is called with Invoke, so it must not be null.
	/// </summary>
	public static void UpdateAskFriendData(Action onSucceeded, Action onFailed)
	{
		GetUserProfile(false, a => {
			onSucceeded.Invoke();
		}, onFailed);
	}

	public static void GetGameFriends(Action<IList<IGameFriend>> onSucceeded, Action onFailed)
	{
		// The callbacks always run later from the coroutine, never during this call, because the
		// iterator first waits at least half a second.
		Instance.StartCoroutine(GetGameFriendsIterator(onSucceeded, onFailed));
	}

	/// <summary>
	/// Returns the cached list without fetching; null when nothing is loaded.
	/// </summary>
	public static IList<IGameFriend> GetLastGameFriends()
	{
		return gameFriends;
	}

	private bool isUpdatingGameFriends
	{
		get
		{
			return mIsUpdatingGameFriends;
		}
		set
		{
			mIsUpdatingGameFriends = value;
			log("isUpdatingGameFriends=" + value);
		}
	}
	private bool mIsUpdatingGameFriends = false;

	private static IEnumerator GetGameFriendsIterator(Action<IList<IGameFriend>> onSucceeded, Action onFailed)
	{
		do
		{
			// Polls every half second until no other build runs, the session has started and the
			// scene has finished loading. The do-while means there is always at least one wait.
			yield return new WaitForSeconds(0.5f);
		} while (Instance.isUpdatingGameFriends || (!UserNetworkSessionController.IsSessionStarted) || SceneControl.Instance == null || (!SceneControl.Instance.loadingComplete));
		
		Log.Trace("GetGameFriendsIterator if (!isProviderDatasUpToDate)");
		// Rebuilds only when the list is missing or some provider slot is stale; otherwise it goes
		// straight to serving the cached list below.
		if (!isProviderDatasUpToDate)
		{
			bool failed = false;
			try
			{
				// The busy flag is cleared inside both wrapped callbacks, so it drops whichever
				// way the build ends. failed lets the loop stop after a nested routine reports an
				// error.
				Instance.isUpdatingGameFriends = true;
				onSucceeded = JoinActions<IList<IGameFriend>>(a => {
					Instance.isUpdatingGameFriends = false;
				}, onSucceeded);
				onFailed = JoinActions(() =>
				{
					failed = true;
					Instance.isUpdatingGameFriends = false;
				}, onFailed);
				
				// Get user helpies
				IEnumerator co = GetUserProfileInternal(null, onFailed);
				// Nested routines are stepped by hand and their Current is yielded, so their waits
				// pass to Unity inside this coroutine.
				while (co.MoveNext())
				{
					yield return co.Current;
				}
				
				if (failed)
					yield break;
				UserGameFriend userPofile = userProfile;
				
				Log.Trace("GetGameFriendsIterator foreach (var pd in providerDatas)");
				// Get friends
				List<IGameFriend> merged = new List<IGameFriend>();
				UpdateProviderIdOrder();
				foreach (var pd in providerDatas)
				{
					var provider = pd.provider;
					Log.Trace("GetGameFriendsIterator providerId=" + provider.providerId + " provider.IsAvailable=" + provider.IsAvailable);
					// Unavailable providers are skipped entirely, and any friends stored for them
					// are not merged.
					if (!provider.IsAvailable)
						continue;
					Log.Trace("GetGameFriendsIterator provider '" + provider.providerId + "': pd.isUpToDate=" + pd.isUpToDate + " provider.IsLogined=" + provider.IsLogined);
					// A stale slot is emptied first and refilled only if its provider is logged
					// in; a fresh slot reuses its stored list.
					if (!pd.isUpToDate)
					{
						pd.friends = null;
						if (provider.IsLogined)
						{
							IList<IGameFriend> friends = null;
							co = GetGameFriendInfos(provider, res => friends = res, onFailed);
							while (co.MoveNext())
							{
								yield return co.Current;
							}
							
							if (failed)
								yield break;
							
							Log.Trace("GetGameFriendsIterator helpedYouFriends.Count=" + userPofile.profile.helpedYouFriends.Count);
							// Friends missing from the dictionary get 0 through TryGetValue; when
							// the dictionary is empty, counts keep their construction value.
							if (userPofile.profile.helpedYouFriends.Count > 0)
							{
								foreach (var gfriend in friends)
								{
									int count;
									userPofile.profile.helpedYouFriends.TryGetValue(gfriend.id, out count);
									gfriend.helpedYou = count;
								}
							}

							if (userPofile.profile.gaveYouFriends.Count > 0)
							{
								foreach (var gfriend in friends)
								{
									int count;
									userPofile.profile.gaveYouFriends.TryGetValue(gfriend.id, out count);
									gfriend.gaveYou = count;
								}
							}
							
							pd.friends = friends;
						}
						else
							pd.friends = null;
					}
					// Slots are merged in provider order, so when two networks return the same
					// game id, the entry from the earlier provider is kept.
					if (pd.friends != null)
						MergeGameFriends(merged, pd.friends);
				}
				
				
				// Get bot player
				Log.Trace("GetGameFriendsIterator // Get bot player");
				IGameFriend bot = null;
				co = GetBotFriend((fr) => bot = fr, onFailed);
				while (co.MoveNext())
				{
					yield return co.Current;
				}
				
				if (failed)
					yield break;
				merged.Add(bot);
				
				// Get user profile and add to list
				Log.Trace("GetGameFriendsIterator // and finally add me");
				// userProfile may have been cleared while the provider fetches ran, so it is
				// loaded again before the player is appended.
				if (userProfile == null)
				{
					co = GetUserProfileInternal(null, onFailed);
					while (co.MoveNext())
					{
						yield return co.Current;
					}
					
					if (failed)
						yield break;
				}
				
				Log.Trace("GetGameFriendsIterator merged.Add(userProfile)");
				// The player is appended last and then sorted into place by rating together with
				// everyone else.
				merged.Add(userProfile as IGameFriend);
				
				// Sort
				merged.Sort(FriendsCompareByRating);
				
				gameFriends = merged;
				
				// Runs after the new list is installed, so helpers and givers missing from it are
				// dropped from the profile.
				RemoveUnknownHelpYouFriends();
				RemoveUnknownGiveYouFriends();
				
				// Clearing the flag marks success, so the finally block does not report failure.
				Instance.isUpdatingGameFriends = false;
			}
			finally
			{
				// The finally block also runs when the iterator is disposed early; a flag still
				// set there means neither outcome was reported, so failure is fired.
				if (Instance.isUpdatingGameFriends)
				{
					onFailed.Fire();
				}
			}
		}
		
		if (gameFriends != null)
		{
			// Keeps the player's xp in line with DataCore: a cached 1200 against a current 1350 is
			// updated and the list is sorted again.
			if (userProfile != null && userProfile.xp != DataCore.Instance.xp)
			{
				userProfile.xp = DataCore.Instance.xp;
				gameFriends.Sort(FriendsCompareByRating);
			}
			onSucceeded.Fire(gameFriends);
			
			OnGameFriendsReceived(gameFriends);
		}
		else
			onFailed.Fire();
	}
	
	/// <summary>
	/// The list built above always has the bot and the player appended, so 2 is subtracted: 7
	/// entries record 5 friends, and the result is clamped at 0.
	/// </summary>
	static void OnGameFriendsReceived(List<IGameFriend> gameFriends)
	{
		int super_heros = 2;
		int friends = gameFriends.Count - super_heros;
		Achievements.SetValueIfMax("friends", Math.Max(0, friends));
	}
	
	static void OnSendHelper(string friendUid)
	{
		Achievements.AddToValue("sendHelper", 1);
	}
	
	static void OnReceiveHelper(string friendUid)
	{
		Achievements.AddToValue("recvHelper", 1);
	}
	
	static IEnumerable<string> GetRemoveUnknownFriends(IList<string> uidsRef)
	{
		// If any network linked in the profile is not logged in, its friends cannot be checked, so
		// the method returns null and changes nothing.
		foreach (string provId in userProfile.profile.socials.Keys)
		{
			var sp = Core.SocialManager.GetProvider(provId);
			if (sp == null || !sp.IsLogined) 
				return null;
		}
		
		List<string> result = null;
		Func<string, bool> hasFriend = uid =>
			gameFriends.Find(gf => gf.id == uid) != null;
		// Walks backwards so RemoveAt does not skip entries. For uids [a, b, c] with only b in
		// gameFriends, it leaves [b] and returns [c, a]; it returns null when nothing is removed.
		for (int i = uidsRef.Count - 1; i >= 0; --i)
		{
			string uid = uidsRef[i];
			if (!hasFriend(uid))
			{
				uidsRef.RemoveAt(i);
				if (result == null)
					result = new List<string>();
				result.Add(uid);
			}
		}
		return result;
	}
	
	static void RemoveUnknownHelpYouFriends()
	{
		if (userProfile == null)
			return;
		// A copy of the keys is passed, so the removal inside GetRemoveUnknownFriends does not
		// touch the dictionary itself.
		var res = GetRemoveUnknownFriends(new List<string>(userProfile.profile.helpedYouFriends.Keys));
		if (res != null)
			userProfile.profile.RemoveHelpers(res);
	}

	static void RemoveUnknownGiveYouFriends()
	{
		if (userProfile == null)
			return;
		var res = GetRemoveUnknownFriends(new List<string>(userProfile.profile.gaveYouFriends.Keys));
		if (res != null)
			userProfile.profile.RemoveHolidayGivers(res);
	}

	public static void acceptInviteBonus(int bonusId, Action onSucceeded, Action onFailed)
	{
		acceptInviteBonuses( new int[] {bonusId}, onSucceeded, onFailed );
	}

	public static void acceptInviteBonuses(IList<int> ids, Action onSucceeded, Action onFailed)
	{
		// Uses the cached profile when present and requests one only otherwise; the two methods
		// below follow the same pattern.
		Action<UserProfile> acceptAction = (UserProfile profile) => {
			profile.acceptInviteBonuses(ids, onSucceeded, onFailed);
		};

		if (userProfile != null)
			acceptAction(userProfile.profile);
		else
			UserProfile.Request(acceptAction, onFailed, false);
	}

	public static void acceptSystemBonuses(IList<int> ids, Action onSucceeded, Action onFailed)
	{
		Action<UserProfile> acceptAction = (UserProfile profile) => {
			profile.acceptSystemBonuses(ids, onSucceeded, onFailed);
		};
		
		if (userProfile != null)
			acceptAction(userProfile.profile);
		else
			UserProfile.Request(acceptAction, onFailed, false);
	}

	public static void acceptPackBonuses(IList<int> ids, string id_pack, Action onSucceeded, Action onFailed)
	{
		Action<UserProfile> acceptAction = (UserProfile profile) => {
			profile.acceptPackBonuses(ids, id_pack, onSucceeded, onFailed);
		};
		
		if (userProfile != null)
			acceptAction(userProfile.profile);
		else
			UserProfile.Request(acceptAction, onFailed, false);
	}
	
	public static void helpFix_CalcHelpsRequired(ITileBuilding build, Action<AskFriendData> onSucceeded, Action onFailed)
	{
		// A building without an active breakdown fails at once.
		if (build.ActiveBreakdown == null)
		{
			Log.Error("build " + build.Name + " with ID=" + build.id + " is not broken");
			onFailed();
			return;
		}
		
		int fix_rubies = build.ActiveBreakdown.CostRealMoney;

		Action calcHelpsRequired = () => {

				// With 6 entries in the list, 5 is sent as friend_count. The server reply supplies
				// helps_required and calculation_id, both defaulting to 0, and progress starts at
				// 0.
				int friendsCount = gameFriends.Count - 1; // Do not count "NOT A USER" friend
			BackEndRequest.CallWithSession("friends.helpFix.calcHelpsRequired", new { building = build.Name, friend_count = friendsCount, fix_rubies = fix_rubies },
			                               (result) => {
				log("friends.helpFix.calcHelpsRequired");
				onSucceeded.Fire(new AskFriendData(build, 0, result.GetInt("helps_required", 0), result.GetInt("calculation_id", 0)));
			}, (_) => {
				logFail("friends.helpFix.calcHelpsRequired");
				onFailed.Fire();
			});
		};
		
		if (gameFriends == null)
		{
			// Loads the friend list first when none is cached; the continuation ignores its
			// argument and reads the static list.
			GetGameFriends(_ => calcHelpsRequired(), onFailed);
		}
		else
		{
			calcHelpsRequired();
		}

	}

	public static void helpFix_Request(int calculationId, ITileBuilding build, Action<AskFriendData> onSucceeded, Action onFailed, bool doSocialPost = true)
	{
		GetGameFriends((list) => {
			// Collects every entry with a game id except the player, so the bot is included.
			var friendIds = new List<string>(gameFriends.Where(gf => !gf.id.IsNullOrEmpty() && !gf.isMe()).Select(gf => gf.id));
			string buildingName = null;
			if (build == null)
			{
				helpFix_RequestAuto( onSucceeded, onFailed );
				return;
			}
			if (build.ActiveBreakdown != null)
			{
				buildingName = build.ActiveBreakdown.Name;
			}
			// The calculationId argument is sent under the name helps_required, and the server's
			// own helps_required goes into the new AskFriendData.
			BackEndRequest.CallWithSession("friends.helpFix.request", new { helps_required = calculationId, building = build.Name, crack = buildingName, building_unique = build.id, friends = friendIds },
				(result) => {
					// The profile cache is dropped because the server state changed, and the
					// reminder stamp is reset, so CanRemindHelp waits a full day.
					UserProfile.Invalidate();
					if (DataCore.Instance == null)
					{
						logFail("friends.helpFix.request - DataCore.Instance == null");
						onFailed.Fire();
						return;
					}

					log("friends.helpFix.request");
					var afd = new AskFriendData(build, 0, result.GetInt("helps_required", 0), calculationId);
					CurrentAskFriendData = afd;
					DataCore.Instance.RemindHelpStamp = DateTime.UtcNow;

					if (doSocialPost)
						Core.SocialManager.StartActivity(SocialManager.ActivityKind.requestForHelp, new Dictionary<string, string> { { "building", build.Name } });
					onSucceeded.Fire(afd);
				}, (_) => {
					logFail("friends.helpFix.request");
					onFailed.Fire();
				});
		}, onFailed);
	}

	public static void helpFix_RequestAuto(Action<AskFriendData> onSucceeded, Action onFailed = null)
	{
		// With no broken building, an empty request is stored and reported as success. Otherwise
		// it chains the calculation and the request, without a social post.
		ITileBuilding build = Render.Getlayer_Buildings().FindCheapestBrokenBuilding();
		if (build == null)
		{
			CurrentAskFriendData = AskFriendData.Empty;
			onSucceeded.Fire(CurrentAskFriendData);
			return;
		}
		helpFix_CalcHelpsRequired(build, afd => {
			helpFix_Request(afd.calculationId, build, onSucceeded, onFailed, false);
		}, onFailed);
	}

	public static void helpFix_RequestRemind(Action onSucceeded, Action onFailed)
	{
		GetGameFriends((list) => {
			var friendIds = new List<string>(gameFriends.Where(gf => !gf.id.IsNullOrEmpty() && !gf.isMe() && !gf.isBot()).Select(gf => gf.id));
			// Dialog targets are only Facebook friends that have both a game id and a social id,
			// leaving out the player and the bot.
			var friendSocialUids = new List<string>(gameFriends.Where(gf => !gf.id.IsNullOrEmpty() && !gf.socialId.IsNullOrEmpty() && gf.socialProviderId == "fb" && !gf.isMe() && !gf.isBot()).Select(gf => gf.socialId));
			BackEndRequest.CallWithSession("friends.helpFix.requestRemind", new { friends = friendIds }, (result) => {
				if (DataCore.Instance == null)
				{
					logFail("friends.helpFix.requestRemind - DataCore.Instance == null");
					onFailed.Fire();
					return;
				}

				log("friends.helpFix.requestRemind");
				DataCore.Instance.RemindHelpStamp = DateTime.UtcNow;
				
				if (WebGLPlugin.initialData.providerId != "fb" || UnityEngine.Random.value < 0.5f)
				{ // Allways post for Vk and Ok, and randomly for Fb
					Core.SocialManager.StartActivity(SocialManager.ActivityKind.requestForHelp, new Dictionary<string, string> { { "building", CurrentAskFriendData.buildName } });
				}
				else
				{
					FacebookProvider.AskForHelp(friendSocialUids.ToArray());
				}
				onSucceeded.Fire();
			}, (_) => {
				logFail("friends.helpFix.requestRemind");
				onFailed.Fire();
			});
		}, onFailed);
	}

	/// <summary>
	/// Clears the local request before the server call, which is sent without callbacks.
	/// </summary>
	public static void helpFix_Remove()
	{
		CurrentAskFriendData = AskFriendData.Empty;
		BackEndRequest.CallWithSession("friends.helpFix.remove");
	}

	public static void helpFix_Help(string friendUid, Action<IGameFriend> onSucceeded, Action onFailed)
	{ 
		BackEndRequest.CallWithSession("friends.helpFix.help", new { friendUid = friendUid },
		(result) => {
			if (DataCore.Instance == null)
			{
				logFail("friends.helpFix.help - DataCore.Instance == null");
				onFailed.Fire();
				return;
			}
			if (gameFriends == null)
			{
				logFail("friends.helpFix.help - gameFriends == null");
				onFailed.Fire();
				return;
			}

			log("friends.helpFix.help");

			// The cast to GameFriend means the player's own entry, a UserGameFriend, is never
			// matched; when nothing matches, onSucceeded still runs, with null.
			GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
			if (gfriend != null)
			{
				if (gfriend.helpStatus == GameFriendHelpStatuses.Help)
					gfriend.helpStatus = GameFriendHelpStatuses.HelpedReminded;

				// Reward is the floor of the square root of both levels times a multiplier of 10
				// when the "price" test value is "b", else 1. Levels 8 and 5 give sqrt(40) = 6
				// coins, or sqrt(400) = 20 with the multiplier.
				DataCore.AddCoins((int)Math.Sqrt(DataCore.Instance.level * gfriend.GetLevel() * ((ABTester.GetValue("price").ToLower().Equals("b"))?(10):(1))), SceneControl.Instance.touchPosUV);
				Analytics.FriendsHelpFix();
			}
			else
				Log.Error("Friend uid=" + friendUid + " not found");
			
			onSucceeded.Fire(gfriend);
			OnSendHelper(friendUid);
		},
		(_) => {
			logFail("friends.helpFix.help");
			onFailed.Fire();
		});
	}

	/// <summary>
	/// Result of a received help; helpFix_ClearQueue passes progress -1 with no friend for requests
	/// that were dropped.
	/// </summary>
	public class HelpFixCallbackParam
	{
		public int progress;
		public IGameFriend gfriend;
		public List<BaseConsumable> bonuses;
		public HelpFixCallbackParam(int progress, IGameFriend gfriend, List<BaseConsumable> bonuses = null)
		{
			this.bonuses = bonuses;
			this.gfriend = gfriend;
			this.progress = progress;
		}
	}

	class HelpFixRecieveRequest
	{
		public string friendUid;
		public Action<HelpFixCallbackParam> onSucceeded;
		public Action onFailed;
		public HelpFixRecieveRequest(string friendUid, Action<HelpFixCallbackParam> onSucceeded, Action onFailed)
		{
			this.friendUid = friendUid;
			this.onSucceeded = onSucceeded;
			this.onFailed = onFailed;
		}
	}

	/// <summary>
	/// The request is queued, and if nothing is in flight the head of the queue starts at once; the
	/// queue is empty whenever activeRequest is false.
	/// </summary>
	public static void helpFix_Receive(string friendUid, Action<HelpFixCallbackParam> onSucceeded, Action onFailed)
	{
		Instance.helpRecieveRequests.Enqueue(new HelpFixRecieveRequest(friendUid, onSucceeded, onFailed));
		if (!Instance.activeRequest)
			Instance.DoHelpfixRecieveRequest(Instance.helpRecieveRequests.Dequeue());
	}

	/// <summary>
	/// Answers each waiting request with progress -1 and empties the queue; the request already in
	/// flight carries on.
	/// </summary>
	public static void helpFix_ClearQueue()
	{
		foreach (var rr in Instance.helpRecieveRequests)
		{
			rr.onSucceeded.Fire(new HelpFixCallbackParam(-1, null, null));
		}
		Instance.helpRecieveRequests.Clear();
	}

	private Queue<HelpFixRecieveRequest> helpRecieveRequests = new Queue<HelpFixRecieveRequest>();
	bool activeRequest = false;
	/// <summary>
	/// Every completion path of DoHelpfixRecieveRequest ends here, so the queue keeps moving after
	/// failures too.
	/// </summary>
	void DoNextHelpfixRecieveRequest()
	{
		if (helpRecieveRequests.Count > 0)
			DoHelpfixRecieveRequest(helpRecieveRequests.Dequeue());
		else
			activeRequest = false;
	}
	
	private static void helpFix_ConfirmFix()
	{
		BackEndRequest.CallWithSession("friends.helpFix.confirmFix");
	}

	void DoHelpfixRecieveRequest(HelpFixRecieveRequest request)
	{
		activeRequest = true;
		string friendUid = request.friendUid;
		Action<HelpFixCallbackParam> onSucceeded = request.onSucceeded;
		Action onFailed = request.onFailed;
		BackEndRequest.CallWithSession("friends.helpFix.receive", new { friendUid = friendUid },
		                               (result) => {
			if (gameFriends == null)
			{
				logFail("friends.helpFix.recieve - gameFriends == null");
				onFailed.Fire();
				DoNextHelpfixRecieveRequest();
				return;
			}

			log("friends.helpFix.receive");

			// Bonus items from the reply are consumed right away and reported to analytics.
			var bonuses = new List<BaseConsumable>(MiniEventData.Pack.ReadItems(result, "bonus"));
			if (!bonuses.IsNullOrEmpty())
			{
				for (int i = 0; i < bonuses.Count; i++)
				{
					DataCore.Consume(bonuses[i]);
				}
				Analytics.FriendsPresentRecieved(bonuses);
			}

			// Если совпадает, клиенту нужны данные об окончании ремонта
			bool isFixed = (result.GetString("status", null) == "FIXED");

			// With need 5, a reply with progress 3 stores 3. A "FIXED" status yields 5, repairs
			// the building locally and clears the request.
			int newProgress = isFixed ? CurrentAskFriendData.need : result.GetInt("progress", 0);

			if (isFixed)
			{
				if (CurrentAskFriendData.building != null)
					CurrentAskFriendData.building.FixProductionBreakdown(false);
				CurrentAskFriendData = AskFriendData.Empty;
			}
			else
			{
				// Read, change and write back through the setter, so DataCore stores the new
				// progress.
				var afd = CurrentAskFriendData;
				afd.progress = newProgress;
				CurrentAskFriendData = afd;
			}

			if (userProfile != null)
			{
				// Clears the helper both in the profile and on the list entry, so it no longer
				// counts in GetFriendsHelpCount.
				userProfile.profile.helpedYouFriends.Remove(friendUid);
			}

			GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
			if (gfriend != null)
			{
				gfriend.helpedYou = 0;
			}
			else
				Log.Error("Friend uid=" + friendUid + " not found");
			DataCore.questCore.HelpedFriend();
			onSucceeded.Fire(new HelpFixCallbackParam(newProgress, gfriend, bonuses));
			
			// The confirm call is sent after every successful receive, whatever the status.
			helpFix_ConfirmFix();
			OnReceiveHelper(friendUid);
			DoNextHelpfixRecieveRequest();
		},
		(_) => {
			logFail("friends.helpFix.receive");
			onFailed.Fire();
			DoNextHelpfixRecieveRequest();
		});
	}


	public static void helpFix_Remind(string friendUid, Action<IGameFriend> onSucceeded, Action onFailed)
	{ 
		BackEndRequest.CallWithSession("friends.helpFix.remind", new { friendUid = friendUid },
		(result) => {
			if (gameFriends == null)
			{
				logFail("friends.helpFix.remind - gameFriends == null");
				onFailed.Fire();
				return;
			}
			
			log("friends.helpFix.remind");
			GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
			// Only a friend in the Remind state moves to HelpedReminded; any other case logs the
			// not-found error, even when the friend exists.
			if (gfriend != null && gfriend.helpStatus == GameFriendHelpStatuses.Remind)
			{
				gfriend.helpStatus = GameFriendHelpStatuses.HelpedReminded;
			}
			else
				Log.Error("Friend uid=" + friendUid + " not found");
			
			onSucceeded.Fire(gfriend);
		}, 
		(_) => {
			logFail("friends.helpFix.remind");
			onFailed.Fire();
		});
	}

	public static void invite(string providerId, string[] ids, string[] tokens = null, Action onSucceeded = null, Action onFailed = null)
	{
		// Forwards the network, the ids and the optional tokens; nothing cached is changed.
		BackEndRequest.CallWithSession("friends.invite", new { network = providerId, ids = ids, tokens = tokens },
		(result) => {
			log("friends.invite");
			onSucceeded.Fire();
		},
		(_) => {
			logFail("friends.invite");
			onFailed.Fire();
		});
	}
	
	public static void holiday_Receive(string friendUid, Action<int, IGameFriend> onSucceeded, Action onFailed)
	{
		// The simulated branch waits half a second and credits the friend's local gaveYou instead
		// of calling the server.
		if (DebugMenu_HolidayGiftTest)
		{
			Timer.Delay(0.5f, () => {
				GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
				int count = 0;
				if (gfriend != null)
				{
					count = gfriend.gaveYou;
					DataCore.AddHolidayMoney(count);
					DataCore.questCore.HolidayFromFriends(count);
					gfriend.gaveYou = 0;
				}
				else
					Log.Error("Friend uid=" + friendUid + " not found");
				onSucceeded.Fire(count, gfriend);
			});
		}
		else
		{
			BackEndRequest.CallWithSession("friends.holiday.giftReceive", new { friendUid = friendUid },
			(result) =>
			{
				if (gameFriends == null)
				{
					logFail("friends.holiday.giftReceive - gameFriends == null");
					onFailed.Fire();
					return;
				}
				
				log("friends.holiday.giftReceive");
				
				int count = result.GetInt("count", 0);
				
				if (userProfile != null)
				{
					// The profile entry is dropped whether or not the friend is in the list, but
					// the count is credited only when the friend is found.
					userProfile.profile.gaveYouFriends.RemoveAll((id, c) => id == friendUid);
				}
				
				GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
				if (gfriend != null)
				{
					DataCore.AddHolidayMoney(count);
					DataCore.questCore.HolidayFromFriends(count);
					gfriend.gaveYou = 0;
				}
				else
					Log.Error("Friend uid=" + friendUid + " not found");

				onSucceeded.Fire(count, gfriend);
			},
			(_) => {
				logFail("friends.holiday.giftReceive");
				onFailed.Fire();
			});
		}
	}
	
	public static void holiday_Give(string friendUid, Action<bool, IGameFriend> onSucceeded, Action onFailed)
	{
		if (DebugMenu_HolidayGiftTest)
		{ // Delayed
			Timer.Delay(0.5f, () => {
				GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
				// The bool passed to onSucceeded is true only when the friend was found and wanted
				// a gift; the flag is then cleared and quests are credited with
				// HolidayEvent.canGiveCount.
				if (gfriend != null && gfriend.wantHolidayGift)
				{
					gfriend.wantHolidayGift = false;
					DataCore.questCore.HolidayToFriends(HolidayEvent.canGiveCount);
					onSucceeded.Fire(true, gfriend);
				}
				else
				{
					Log.Error("Friend for holiday gift uid=" + friendUid + " not found");
					onSucceeded.Fire(false, gfriend);
				}
			});
		}
		else
		{
			BackEndRequest.CallWithSession("friends.holiday.give", new { friendUid = friendUid },
			(result) =>
			{
				if (DataCore.Instance == null)
				{
					logFail("friends.holiday.give - DataCore.Instance == null");
					onFailed.Fire();
					return;
				}
				if (gameFriends == null)
				{
					logFail("friends.holiday.give - gameFriends == null");
					onFailed.Fire();
					return;
				}
				
				log("friends.holiday.give");
				GameFriend gfriend = gameFriends.Find(gf => gf.id == friendUid) as GameFriend;
				if (gfriend != null && gfriend.wantHolidayGift)
				{
					gfriend.wantHolidayGift = false;
					DataCore.questCore.HolidayToFriends(HolidayEvent.canGiveCount);
					onSucceeded.Fire(true, gfriend);
				}
				else
				{
					Log.Error("Friend for holiday gift uid=" + friendUid + " not found");
					onSucceeded.Fire(false, gfriend);
				}
			},
			(_) => {
				logFail("friends.holiday.give");
				onFailed.Fire();
			});
		}
	}

	public static void PreloadData()
	{
		// Waits each frame for the session, then fills the cache; the callbacks only log.
		Instance.StartCoroutine(PreloadDataEnumerator());
	}

	static IEnumerator PreloadDataEnumerator()
	{

		while (!UserNetworkSessionController.IsSessionStarted)
			yield return new WaitForEndOfFrame();

		GetGameFriends((x) => {
			log("Game friends preloaded");
		}, () => {
			log("Game friends NOT preloaded");
		});
	}

	private static void InvalidateUserProfile()
	{
		// Drops both the local player entry and UserProfile's own cache, so the next request
		// reaches the server.
		userProfile = null;
		UserProfile.Invalidate();
	}

	/// <summary>
	/// Linear search by game id; returns -1 when absent.
	/// </summary>
	private static int FindGameFriendIndex(string id, IList<IGameFriend> friends)
	{
		for (int i = 0; i < friends.Count; i++)
		{
			if (friends[i].id == id)
				return i;
		}
		return -1;
	}
	
	private static void MergeGameFriends(List<IGameFriend> target, IList<IGameFriend> source)
	{
		// The first list is added whole, keeping any duplicates inside it; later lists add only
		// ids not yet present.
		if (target.Count == 0)
		{
			target.AddRange(source);
			
		}
		else
		{
			foreach (var friend in source)
			{
				if (FindGameFriendIndex(friend.id, target) < 0)
					target.Add(friend);
			}
		}
	}
	
	/// <summary>
	/// Sorts by xp descending, then coins descending, then first name and last name ascending; a
	/// friend with xp 500 goes before one with xp 300 whatever their coins.
	/// </summary>
	private static int FriendsCompareByRating(IGameFriend a, IGameFriend b)
	{
		if (a.xp > b.xp)
			return -1;
		if (a.xp < b.xp)
			return 1;
		if (a.coins > b.coins)
			return -1;
		if (a.coins < b.coins)
			return 1;
		int ret = a.firstName.CompareTo(b.firstName);
		if (ret != 0)
			return ret;
		ret = a.lastName.CompareTo(b.lastName);
		return ret;
	}
	
	/// <summary>
	/// Orders by received help, received gifts, open help requests, gift wishes and pending
	/// reminders, each with the friend that has it first, then falls back to rating.
	/// </summary>
	public static int FriendsCompareByHelp(IGameFriend a, IGameFriend b)
	{
		if (a.helpedYou > b.helpedYou)
			return -1;
		if (a.helpedYou < b.helpedYou)
			return 1;
		if (a.gaveYou > b.gaveYou)
			return -1;
		if (a.gaveYou < b.gaveYou)
			return 1;
		if (a.helpStatus == GameFriendHelpStatuses.Help && b.helpStatus != GameFriendHelpStatuses.Help)
			return -1;
		if (a.helpStatus != GameFriendHelpStatuses.Help && b.helpStatus == GameFriendHelpStatuses.Help)
			return 1;
		if (a.wantHolidayGift && !b.wantHolidayGift)
			return -1;
		if (!a.wantHolidayGift && b.wantHolidayGift)
			return 1;
		if (a.helpStatus == GameFriendHelpStatuses.Remind && b.helpStatus != GameFriendHelpStatuses.Remind)
			return -1;
		if (a.helpStatus != GameFriendHelpStatuses.Remind && b.helpStatus == GameFriendHelpStatuses.Remind)
			return 1;
		
		return GameFriendsManager.FriendsCompareByRating(a, b);
	}



	/// <summary>
	/// One cache per provider id, created on first use and cleared by InvalidateAll.
	/// </summary>
	static Dictionary<string, CachedSocialFriends> cachedSocialFriends = new Dictionary<string, CachedSocialFriends>();
	/// <summary>
	/// Always fetches all friends and filters locally, so one fetch serves every FriendType for 300
	/// seconds. expairStamp starts at DateTime.MinValue, so the first call always fetches.
	/// </summary>
	class CachedSocialFriends
	{
		const int CACHE_SECONDS = 300;
		SocialProvider provider;
		DateTime expairStamp;
		IList<ISocialFriend> friends;
		
		public CachedSocialFriends(SocialProvider provider)
		{
			this.provider = provider;
		}
		
		public void GetFriends(FriendType friendType, Action<IList<ISocialFriend>> onComplete, Action onFailed)
		{
			if (DateTime.UtcNow < expairStamp)
			{
				GetCached(friendType, onComplete);
			}
			else if (provider.graph != null)
			{
				provider.graph.GetFriendsInfo(FriendType.Both, (friends) => {
					this.friends = friends;
					this.expairStamp = DateTime.UtcNow + TimeSpan.FromSeconds(CACHE_SECONDS);
					GetCached(friendType, onComplete);
				}, _ => onFailed.Fire());
			}
			else
				onFailed.Fire();
		}
		
		void GetCached(FriendType friendType, Action<IList<ISocialFriend>> onComplete)
		{
			if (friendType == FriendType.Both)
			{
				onComplete.Fire(this.friends);
			}
			else
			{
				// AppUser keeps friends with hasApp set; any other non-Both type keeps those
				// without it.
				onComplete.Fire(new List<ISocialFriend>(this.friends.Where(sf => sf.hasApp == (friendType == FriendType.AppUser))));
			}
		}
	}

	public static void GetSocialFriends(SocialProvider provider, FriendType friendType, Action<IList<ISocialFriend>> onComplete, Action onFailed)
	{
		// A null provider fails at once; otherwise the cached or freshly fetched list is served.
		if (provider == null)
		{
			onFailed.Fire();
			return;
		}
		CachedSocialFriends cache;
		if (!cachedSocialFriends.TryGetValue(provider.providerId, out cache))
			cachedSocialFriends[provider.providerId] = cache = new CachedSocialFriends(provider);
		cache.GetFriends(friendType, onComplete, onFailed);
	}

	private static int RandomScatter(int value)
	{
		// Integer Range excludes its upper bound, so a value of 10 yields 5 to 14.
		return UnityEngine.Random.Range(value >> 1, value + (value >> 1));
	}

	/// <summary>
	/// Друзья, которые играют в игру
	/// </summary>
	/// <param name="provider">SocialProvider</param>
	/// <param name="onSucceeded">Returns List<GameFriend></param>
	/// <param name="onFailed">Empty</param>
	/// <returns></returns>
	private static IEnumerator GetGameFriendInfos(SocialProvider provider, Action<IList<IGameFriend>> onSucceeded, Action onFailed)
	{
		// Waits one frame, then loads the app-using friends through the social cache and polls
		// each frame until a callback runs.
		yield return new WaitForEndOfFrame();
		
		IList<ISocialFriend> socialFriends = null;
		
		bool finished = false;

		GetSocialFriends(provider, FriendType.AppUser, data =>
		{
			socialFriends = data;
			finished = true;
		}, () =>
		{
			finished = true;
			onFailed.Fire();
		});

		while (!finished)
			yield return new WaitForEndOfFrame();

		// On failure onFailed has already fired, so the routine ends without calling onSucceeded.
		if (socialFriends == null)
			yield break;

		var idToSF = new Dictionary<string, ISocialFriend>(socialFriends.Count);
		// Maps social id to social friend; a repeated id keeps the last one.
		foreach (var sf in socialFriends)
			idToSF[sf.id] = sf;

		finished  = false;
		List<string> ids = new List<string>(socialFriends.Select(sf => sf.id));

		// The reply is keyed by social id, and every key must be in idToSF, because the indexer
		// throws otherwise. Names, avatar and gender come from the network; uid, exp, money, help
		// state, badges and the gift wish come from the server.
		BackEndRequest.CallWithSession("friends.info", new {network = provider.providerId, ids = ids},
		                               (result) => {
			log("friends.info");
			List<IGameFriend> list = new List<IGameFriend>(result.Count);
			foreach (string socialId in result.Keys)
			{
				JsonObject friendInfo = result.GetObject(socialId, null);
				GameFriendHelpStatuses helpStatus;
				string helpFixBuildId;
				readFriendHelpFix(friendInfo, out helpStatus, out helpFixBuildId);
				List<string> badges;
				readFriendBadges(friendInfo, out badges);

				ISocialFriend socialFriend = idToSF[socialId];
				
				list.Add(new GameFriend(friendInfo.GetString("uid", null), 
				                        friendInfo.GetInt("exp", 0), 
				                        friendInfo.GetInt("money", 0),
				                        helpFixBuildId,
				                        helpStatus,
				                        provider.providerId, 
				                        socialId,
				                        socialFriend.firstName,
				                        socialFriend.lastName, 
				                        socialFriend.avatarUrl,
				                        badges,
				                        socialFriend.gender){wantHolidayGift=friendInfo.GetInt("wantHolidayGift", 0) > 0});
			}
			onSucceeded.Fire(list);
			finished = true;
		},
		(_) => {
			logFail("friends.info");
			finished = true;
			onFailed.Fire();
		});

		while (!finished)
			yield return new WaitForEndOfFrame();
	}

	public static string CurrentAskFriendDataBuildGUID
	{
		get
		{
			// Null while DataCore does not exist.
			return DataCore.isDataCoreCreated() ? DataCore.Instance.askFriendDataBuildGUID : null;
		}
	}

	public static AskFriendData CurrentAskFriendData{
		get
		{
			// Reads AskFriendData.Empty without DataCore, and writes are dropped then.
			return DataCore.isDataCoreCreated() ? DataCore.Instance.askFriendData : AskFriendData.Empty;
		}
		private set
		{
			if (!DataCore.isDataCoreCreated())
				return;
			DataCore.Instance.askFriendData = value;
		}
	}
	
	/// <summary>
	/// A null part collapses to the other. first runs before second, so busy flags are cleared
	/// before caller callbacks run.
	/// </summary>
	private static Action JoinActions(Action first, Action second)
	{
		if (first == null)
			return second;
		if (second == null)
			return first;
		return () =>
		{
			first();
			second();
		};
	}
	
	private static Action<T> JoinActions<T>(Action<T> first, Action<T> second)
	{
		if (first == null)
			return second;
		if (second == null)
			return first;
		return (T param) =>
		{
			first(param);
			second(param);
		};
	}

	private static IEnumerator GetUserProfileInternal(Action onSucceeded, Action onFailed)
	{
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		// Waits each frame while another profile load runs, then picks the provider before
		// requesting the profile.
		while (Instance.isUpdatingUserProfile)
			yield return wait;

		SocialProvider provider = PreferedLoginedProvider;

		try
		{
			Instance.isUpdatingUserProfile = true;
			onSucceeded = JoinActions(() => { Instance.isUpdatingUserProfile = false; }, onSucceeded);
			onFailed = JoinActions(() => { Instance.isUpdatingUserProfile = false; }, onFailed);

			bool finished = false;

			UserProfile.Request((profile) => {
				log("user.profile");

				try
				{
					var helpFix = profile.helpFix;
					if (helpFix != null)
					{
						string buildGUID = helpFix.building_unique;

						TileLayer layerBuildings = Render.GetLayer(DataCore.Layer.BUILDINGS);
						if (layerBuildings == null)
						{
							logFail("Render.GetLayer(DataCore.Layer.BUILDINGS) is null");
							onFailed.Fire();
							return;
						}

						ITileBuilding build;

						// Quest house buildings are looked up by type name, all others by their
						// unique id.
						if (helpFix.building_id.ToLower().Contains("quest_house"))
						{
							build = layerBuildings.FindFirstTile<ITileBuilding>(t => t.Name == helpFix.building_id) as ITileBuilding;
						}
						else
						{
							build = layerBuildings.FindFirstTile<ITileBuilding>(t => t.id == buildGUID) as ITileBuilding;
						}

						// A missing or no longer broken building clears the local request and
						// removes it on the server.
						if (build == null || !build.IsProductionBroken)
						{
							if (build == null)
								Log.Error("Building GUID=" + buildGUID + " not found (type=" + helpFix.building_id + ")");
							else
								Log.Error("Building GUID=" + buildGUID + " is not broken (type=" + helpFix.building_id + ")");
							CurrentAskFriendData = AskFriendData.Empty;
							BackEndRequest.CallWithSession("friends.helpFix.remove");
						}
						else
						{
							int progress = helpFix.progress;
							int helps_required = helpFix.helps_required;
							// Progress 2 of 4 keeps the request active; 4 of 4 clears it and sends
							// the confirm call.
							if (progress < helps_required)
							{
								CurrentAskFriendData = new AskFriendData(build, progress, helps_required, helpFix.calculation_id);
							}
							else
							{
								CurrentAskFriendData = AskFriendData.Empty;
								helpFix_ConfirmFix();
							}

						}
					}
					else
					{
						CurrentAskFriendData = AskFriendData.Empty;
					}

					// Built from the provider picked before the request: its user name goes into
					// firstName, lastName is left empty, and the avatar and gender come from its
					// graph user.
					userProfile = new UserGameFriend(profile, CurrentAskFriendData.buildName, GameFriendHelpStatuses.None,
					                                 provider.providerId, provider.UserId, provider.UserName, 
					                                 string.Empty, provider.graph.user.avatarUrl, null, provider.graph.user.gender);
				}
				finally
				{
					// Set in finally, so the waiting loop ends even if the building lookup throws.
					finished = true;
				}
				
			}, () =>
				{
					logFail("user.profile");
					finished = true;
					onFailed();
				}, false);

			while (!finished)
				yield return wait;

			// A flag still set means neither the early failure nor InvalidateAll cleared it, so
			// success is reported.
			if (Instance.isUpdatingUserProfile)
				onSucceeded.Fire();
		}
		finally
		{
			// Fires failure only when the flag is still set, which happens when the routine is
			// disposed before reaching the success call.
			if (Instance.isUpdatingUserProfile)
				onFailed.Fire();
		}
	}
		
	static IEnumerator GetBotFriend(Action<IGameFriend> onSucceeded, Action onFailed)
	{
		bool finished = false;
		// The profile is loaded first, because the bot's helped and gave counts come from it.
		UserProfile.Request((profile) => {
			BackEndRequest.CallWithSession("friends.bot", null,
				(result) =>
				{
					if (!DataCore.isDataCoreCreated())
					{
						logFail("friends.bot - !DataCore.isDataCoreCreated()");
						finished = true;
						onFailed.Fire();
						return;
					}
					log("friend.bot");
					GameFriendHelpStatuses helpFixBuildStatus;
					string helpFixBuildId;
					readFriendHelpFix(result, out helpFixBuildStatus, out helpFixBuildId);
					string uid = result.GetString("uid", null);
					// The bot's xp is derived from its server level through the game progress
					// table; it has no social ids or coins and is always male.
					GameFriend gf = new GameFriend(uid,
					                               DataCore.Instance.questManager.gameProgress.GetXPToReachLevel(result.GetInt("level", 0)), 
					                               0,
					                               helpFixBuildId,
					                               helpFixBuildStatus, 
					                               string.Empty, string.Empty,
					                               result.GetString("name", null), 
					                               string.Empty,
					                               result.GetString("avatar", null),
					                               null,
					                               UserGender.Male);

					int count;
					profile.helpedYouFriends.TryGetValue(uid, out count);
					gf.helpedYou = count;

					if (DebugMenu_HolidayGiftTest)
					{
						gf.gaveYou = 1;
						gf.wantHolidayGift = true;
					}
					else
					{
						gf.gaveYou = profile.gaveYouFriends.ContainsKey(uid) ? profile.gaveYouFriends[uid] : 0;
						gf.wantHolidayGift = result.GetInt("wantHolidayGift", 0) > 0;
					}

					onSucceeded.Fire(gf);

					finished = true;
				},
				(onErrorResult) => {
					// The error result is cast to JsonObject only to log it in readable form.
					logFail("friend.bot:\n" + ((JsonObject)onErrorResult).ToString(true));
					finished = true;
					onFailed();
			});
		}, () =>
			{
				finished = true;
				onFailed.Fire();
			}, false);

		while (!finished)
			yield return new WaitForEndOfFrame();
	}

	private static void readFriendHelpFix(JsonObject friendInfo, out GameFriendHelpStatuses status, out string building_id)
	{
		// Defaults to None and an empty id when there is no helpFix object; an object without
		// building_id gives null.
		status = GameFriendHelpStatuses.None;
		building_id = string.Empty;

		JsonObject jHelpFix = friendInfo.GetObject("helpFix", null);
		if (jHelpFix != null)
		{
			string statusStr = jHelpFix.GetString("status", null);
			status = helpStatusFromServerId(statusStr);
			building_id = jHelpFix.GetString("building_id", null);
		}
	}

	private static void readFriendBadges(JsonObject friendInfo, out List<string> badges)
	{
		// The list is never null; each element is added as its string form.
		badges = new List<string>();
		if (friendInfo.Contains((object)"badges"))
		{
			foreach (object ob in friendInfo.GetArray("badges", null))
				badges.Add(ob.ToString());
		}
	}

	private static GameFriendHelpStatuses helpStatusFromServerId(string id)
	{
		switch (id)
		{
		// Unknown statuses and null map to None.
		case "NONE": return GameFriendHelpStatuses.None;
		case "HELP": return GameFriendHelpStatuses.Help;
		case "REMIND": return GameFriendHelpStatuses.Remind;
		case "HELPED_REMINDED": return GameFriendHelpStatuses.HelpedReminded;
		}
		return GameFriendHelpStatuses.None;
	}

	public static IList<IGameFriend> WrapNotAppFriends(IList<ISocialFriend> socialFriends)
	{
		List<IGameFriend> list = new List<IGameFriend>(socialFriends.Count);
		foreach (ISocialFriend sf in socialFriends)
		{
			// Entries with an empty game id that keep the social friend, for friends who do not
			// play.
			list.Add(new GameFriend(string.Empty, 0, 0, string.Empty,
			                        GameFriendHelpStatuses.None, sf.provider.providerId, sf.id,
			                        sf.firstName, sf.lastName, sf.avatarUrl, null, UserGender.Undefined, sf));
		}
		return list;
	}
	
	public static IGameFriend CreateInviteAnyFriend()
	{
		// Needs a logged-in provider, since PreferedLoginedProvider returns null otherwise and its
		// providerId is read.
		return new GameFriend(string.Empty, 0, 0, string.Empty,
		                        GameFriendHelpStatuses.None, PreferedLoginedProvider.providerId, string.Empty,
		                        string.Empty, string.Empty, string.Empty, null, UserGender.Undefined);
	}
}
