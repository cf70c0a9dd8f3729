// The player's profile on the game's server, read from the reply to "user.profile": one shared copy, asked for
// again once invalidated. The reply's keys are the names of the fields below (nested objects likewise);
// "BreakdownEnabled" and "WOFSpinsDone" (booleans) and "ab" (name -> number) are kept for the statics.
using System;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;

public class UserProfile
{
	public class InviteBonus
	{
		public int id;
		public string uid;
		public int rubies;
	}

	public class Purchase
	{
		public string id;
		public bool succeeded;
		public string productId;
		public string orderId;
		public string payAmount;
		public string payCurrency;
	}

	public class DailyBonus
	{
		public int day;
		public int nextDay;
		public int daysSkipped;
	}

	public class SystemBonus
	{
		public int id;
		public string message;
		public int money;
		public int rubies;
		public int holiday_money;
		public int exp;
		public int wheel_spins;
		public BaseConsumable[] packItems;
		public string packID;
		public string gift;
		public int gifts_amount;
	}

	public class HelpFix
	{
		public string building_id;
		public string building_unique;
		public int progress;
		public int helps_required;
		public int calculation_id;
	}

	public class DeepLinking
	{
		public int id;
		public DeepLinkAction action;
	}

	const string BREAKDOWN_ENABLED_KEY = "userProfile.breakdownEnabled";

	static UserProfile current;
	static bool currentValid;
	static Dictionary<string, int> abParameters = new Dictionary<string, int>();
	static List<IAsyncCallback<UserProfile>> waiting = new List<IAsyncCallback<UserProfile>>();
	static int generation;

	static Action<UserProfile> received;

	// A handler added while a valid profile is held gets it at once: the scene subscribes once it has loaded, and a
	// known user's profile may have come before.
	public static event Action<UserProfile> Received
	{
		add
		{
			received += value;
			if (IsValid) value(current);
		}
		remove { received -= value; }
	}

	public string uid;
	public int exp;
	public int money;
	public string country;
	public Dictionary<string, string> socials = new Dictionary<string, string>();
	public IList<Purchase> purchases = new List<Purchase>();
	public IList<DailyBonus> dailyBonuses = new List<DailyBonus>();
	public int dailyBonusDay;
	public int nextDailyBonusDay;
	public bool isRubiesProductionConstructed;
	public IList<SystemBonus> systemBonuses = new List<SystemBonus>();
	public IList<InviteBonus> inviteBonuses = new List<InviteBonus>();
	public Dictionary<string, int> helpedYouFriends = new Dictionary<string, int>();
	public Dictionary<string, int> gaveYouFriends = new Dictionary<string, int>();
	public HelpFix helpFix;
	public JsonObject WheelOFJson;
	public int wheel_spins;
	public string promoSubscription;
	public IList<DeepLinking> deepLinkings = new List<DeepLinking>();

	// Breakdowns are on unless the server's last profile said otherwise (remembered between runs).
	public static bool BreakdownEnabled
	{
		get { return UnityEngine.PlayerPrefs.GetInt(BREAKDOWN_ENABLED_KEY, 1) != 0; }
		private set { UnityEngine.PlayerPrefs.SetInt(BREAKDOWN_ENABLED_KEY, value ? 1 : 0); }
	}

	public static bool WOFSpinsDone { get; private set; }

	public static bool IsValid { get { return current != null && current.isValid; } }

	// False once the profile is invalidated or a newer one has arrived.
	public bool isValid { get { return this == current && currentValid; } }

	public static int GetABParameter(string name)
	{
		int value;
		return abParameters.TryGetValue(name, out value) ? value : 0;
	}

	// Hands over the current profile at once when it is valid (and no update is forced); otherwise asks the
	// server, one request for all callers waiting at the time. A call with no callback asks for the server's news
	// (after a purchase or a promo code, whose results come with the next profile).
	public static IAsyncCallback<UserProfile> Request(Action<UserProfile> onSucceeded = null, Action onFailed = null, bool forceUpdate = false)
	{
		var callback = new ALNOMEX.AsyncCallback<UserProfile>(onSucceeded, onFailed);
		if (forceUpdate || onSucceeded == null && onFailed == null)
		{
			Invalidate();
		}
		if (IsValid)
		{
			callback.Succeed(current);
			return callback;
		}
		waiting.Add(callback);
		if (waiting.Count == 1)
		{
			int requestGeneration = generation;
			BackEndRequest.CallWithSession("user.profile", Utilities.GetNeedItemsJson(),
				json => { if (requestGeneration == generation) OnReceived(json); },
				error => { if (requestGeneration == generation) FailWaiting(); });
		}
		return callback;
	}

	public static void Invalidate()
	{
		currentValid = false;
	}

	// Forgets the profile (another player or a new game); callers still waiting are told it failed.
	public static void DiscardAll()
	{
		++generation;
		current = null;
		currentValid = false;
		abParameters = new Dictionary<string, int>();
		WOFSpinsDone = false;
		FailWaiting();
	}

	static void OnReceived(JsonObject json)
	{
		UserProfile profile;
		try
		{
			profile = new UserProfile(json);
		}
		catch (Exception e)
		{
			Log.Error("UserProfile: bad user.profile reply: " + e.Message + "\n" + json);
			FailWaiting();
			return;
		}
		current = profile;
		currentValid = true;
		BreakdownEnabled = json.GetBoolean("BreakdownEnabled", BreakdownEnabled);
		WOFSpinsDone = json.GetBoolean("WOFSpinsDone", false);
		var ab = new Dictionary<string, int>();
		JsonObject abJson = json.GetObject("ab");
		if (abJson != null)
		{
			foreach (string key in abJson.Keys)
			{
				ab[key] = abJson.GetInt(key);
			}
		}
		abParameters = ab;

		var callbacks = waiting;
		waiting = new List<IAsyncCallback<UserProfile>>();
		received.Fire(profile);
		foreach (var callback in callbacks)
		{
			callback.Succeed(profile);
		}
	}

	static void FailWaiting()
	{
		var callbacks = waiting;
		waiting = new List<IAsyncCallback<UserProfile>>();
		foreach (var callback in callbacks)
		{
			callback.Fail();
		}
	}

	UserProfile(JsonObject json)
	{
		uid = json.GetString("uid");
		exp = json.GetInt("exp");
		money = json.GetInt("money");
		country = json.GetString("country");
		JsonObject socialsJson = json.GetObject("socials");
		if (socialsJson != null)
		{
			foreach (string key in socialsJson.Keys)
			{
				socials[key] = socialsJson.GetString(key);
			}
		}
		purchases = ReadList(json, "purchases", p => new Purchase
		{
			id = p.GetString("id"), succeeded = p.GetBoolean("succeeded"), productId = p.GetString("productId"),
			orderId = p.GetString("orderId"), payAmount = p.GetString("payAmount"), payCurrency = p.GetString("payCurrency"),
		});
		dailyBonuses = ReadList(json, "dailyBonuses", d => new DailyBonus
		{
			day = d.GetInt("day"), nextDay = d.GetInt("nextDay"), daysSkipped = d.GetInt("daysSkipped"),
		});
		dailyBonusDay = json.GetInt("dailyBonusDay");
		nextDailyBonusDay = json.GetInt("nextDailyBonusDay");
		isRubiesProductionConstructed = json.GetBoolean("isRubiesProductionConstructed");
		systemBonuses = ReadList(json, "systemBonuses", b => new SystemBonus
		{
			id = b.GetInt("id"), message = b.GetString("message"), money = b.GetInt("money"), rubies = b.GetInt("rubies"),
			holiday_money = b.GetInt("holiday_money"), exp = b.GetInt("exp"), wheel_spins = b.GetInt("wheel_spins"),
			packItems = b.GetArray("packItems") != null ? BaseConsumable.Factory.Create(b.GetArray("packItems")).ToArray() : null,
			packID = b.GetString("packID"), gift = b.GetString("gift"), gifts_amount = b.GetInt("gifts_amount"),
		});
		inviteBonuses = ReadList(json, "inviteBonuses", b => new InviteBonus
		{
			id = b.GetInt("id"), uid = b.GetString("uid"), rubies = b.GetInt("rubies"),
		});
		helpedYouFriends = ReadCounts(json, "helpedYouFriends");
		gaveYouFriends = ReadCounts(json, "gaveYouFriends");
		JsonObject fix = json.GetObject("helpFix");
		if (fix != null)
		{
			helpFix = new HelpFix
			{
				building_id = fix.GetString("building_id", string.Empty), building_unique = fix.GetString("building_unique"),
				progress = fix.GetInt("progress"), helps_required = fix.GetInt("helps_required"), calculation_id = fix.GetInt("calculation_id"),
			};
		}
		WheelOFJson = json.GetObject("WheelOFJson");
		wheel_spins = json.GetInt("wheel_spins");
		promoSubscription = json.GetString("promoSubscription");
		deepLinkings = ReadList(json, "deepLinkings", d => new DeepLinking { id = d.GetInt("id"), action = ReadDeepLink(d) })
			.Where(d => d.action != null).ToList();
	}

	// An action this version does not know, or a malformed one, is left out.
	static DeepLinkAction ReadDeepLink(JsonObject json)
	{
		try
		{
			return DeepLinkAction.FromJson(json);
		}
		catch (Exception e)
		{
			Log.Warning("UserProfile: deep link " + json + " left out: " + e.Message);
			return null;
		}
	}

	static List<T> ReadList<T>(JsonObject json, string key, Func<JsonObject, T> read)
	{
		var result = new List<T>();
		JsonArray list = json.GetArray(key);
		if (list != null)
		{
			foreach (object item in list)
			{
				JsonObject itemJson = JsonObject.FromObject(item, false);
				if (itemJson != null)
				{
					result.Add(read(itemJson));
				}
			}
		}
		return result;
	}

	static Dictionary<string, int> ReadCounts(JsonObject json, string key)
	{
		var result = new Dictionary<string, int>();
		JsonObject counts = json.GetObject(key);
		if (counts != null)
		{
			foreach (string friend in counts.Keys)
			{
				result[friend] = counts.GetInt(friend);
			}
		}
		return result;
	}

	public void RemoveHelpers(IEnumerable<string> uids)
	{
		foreach (string friend in uids)
		{
			helpedYouFriends.Remove(friend);
		}
	}

	public void RemoveHolidayGivers(IEnumerable<string> uids)
	{
		foreach (string friend in uids)
		{
			gaveYouFriends.Remove(friend);
		}
	}

	// Each accept tells the server and, once it agrees, drops the accepted entries from this profile.
	public void acceptInviteBonuses(IList<int> ids, Action onSucceeded, Action onFailed)
	{
		Accept("bonus.invite.accept", new { ids = ids }, () => RemoveAll(inviteBonuses, b => ids.Contains(b.id)), onSucceeded, onFailed);
	}

	public void acceptSystemBonuses(IList<int> ids, Action onSucceeded, Action onFailed)
	{
		Accept("bonus.system.accept", new { ids = ids }, () => RemoveAll(systemBonuses, b => ids.Contains(b.id)), onSucceeded, onFailed);
	}

	public void acceptPackBonuses(IList<int> ids, string id_pack, Action onSucceeded, Action onFailed)
	{
		Accept("bonus.pack.accept", new { ids = ids, id_pack = id_pack }, () => RemoveAll(systemBonuses, b => ids.Contains(b.id)), onSucceeded, onFailed);
	}

	public void acceptDeepLinking(IList<int> ids, Action onSucceeded, Action onFailed)
	{
		Accept("promos.deepLinking.accept", new { ids = ids }, () => RemoveAll(deepLinkings, d => ids.Contains(d.id)), onSucceeded, onFailed);
	}

	// The reply's data goes to onSucceeded: time_start, is_progress and rubiesProduction.
	public void acceptDailyBonuses(Action<JsonObject> onSucceeded, Action onFailed)
	{
		BackEndRequest.CallWithSession("bonus.daily.accept", null, json =>
		{
			// The day taken is now the profile's day, as the server's next profile has it.
			if (dailyBonuses.Count > 0)
			{
				dailyBonusDay = dailyBonuses[0].day;
				nextDailyBonusDay = dailyBonuses[0].nextDay;
			}
			dailyBonuses = new List<DailyBonus>();
			onSucceeded.Fire(json);
		}, error => onFailed.Fire());
	}

	static void Accept(string command, object args, Action removeAccepted, Action onSucceeded, Action onFailed)
	{
		BackEndRequest.CallWithSession(command, args, json =>
		{
			removeAccepted();
			onSucceeded.Fire();
		}, error => onFailed.Fire());
	}

	static void RemoveAll<T>(IList<T> list, Func<T, bool> match)
	{
		for (int i = list.Count - 1; i >= 0; --i)
		{
			if (match(list[i]))
			{
				list.RemoveAt(i);
			}
		}
	}
}
