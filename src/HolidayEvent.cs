/*
 * Runs a timed holiday event with three phases set by start, money and end dates: a free-currency
 * phase, a purchase phase, and finished. The dates come from SetupDates, from Setup with a Data
 * object, or from the built-in defaults. Data can be read from server JSON or local storage and
 * written back to storage. Each date change runs UpdateLastCanBuyCurrency, which raises
 * StateChanged only when the phase changes. A once-only periodic timer repeats that check so
 * listeners see the change as time passes. CheckForHolidayStop reports leftover holiday money to
 * the backend after the event and resets it to zero.
 */
using System;
using ALNOMEX;

public class HolidayEvent {
	public const string CURRENT_NAME = "easter";
	private static DateTime StartDate = new DateTime(2016, 3, 1);
	private static DateTime MoneyDate = new DateTime(2016, 3, 8);
	private static DateTime EndDate = new DateTime(2016, 3, 16);
	/// <summary>
	/// How many gifts may be given; Setup overwrites it, and a parameterless Data copies it.
	/// </summary>
	private static int mCanGiveCount = 1;

	public static event Action StateChanged;

	private static bool isTimeInitialized;
	/// <summary>
	/// Null while the event is not running, true in the free phase and false in the purchase phase;
	/// UpdateLastCanBuyCurrency compares against it to detect transitions.
	/// </summary>
	private static bool? lastIsFreeCurrency;

	public static DateTime EventEndTime {
		get { return EndDate; }
	}

	public static GUIWndHolidayShop.SlotData[] shopItems = new[] {
		new GUIWndHolidayShop.SlotData("easter_h_3", "holidaybuilding1", GameUris.GetImageUrl("easter", "easter_1.jpg")),
		new GUIWndHolidayShop.SlotData("easter_h_2", "holidaybuilding2", GameUris.GetImageUrl("easter", "easter_2.jpg")),
		new GUIWndHolidayShop.SlotData("easter_h_1", string.Empty, GameUris.GetImageUrl("easter", "easter_3.jpg")),
		new GUIWndHolidayShop.SlotData("d_easter_rabbit", string.Empty, GameUris.GetImageUrl("easter", "easter_4.jpg")),
		new GUIWndHolidayShop.SlotData("d_easter_chick", string.Empty, GameUris.GetImageUrl("easter", "easter_5.jpg"))
	};

	public static DateTime moneyDate {
		get { return MoneyDate; }
	}

	public static Status CurrentStatus {
		get {
			// The start bound is strict here, unlike isStarted, so at exactly StartDate this
			// returns Finished while isStarted is already true.
			if (GetNow() > StartDate && GetNow() < MoneyDate) {
				return Status.Started;
			}
			if (GetNow() >= MoneyDate && GetNow() < EndDate) {
				return Status.StartedPurchseEnabled;
			}
			return Status.Finished;
		}
	}

	public static bool isStarted {
		get {
			var now = GetNow();
			return now >= StartDate && now < EndDate;
		}
	}

	public static bool isGiftsEnabled {
		get { return isStarted; }
	}

	public static int canGiveCount {
		get { return mCanGiveCount; }
	}

	/// <summary>
	/// The money bound is strict in both properties, so at exactly MoneyDate neither isFreeCurrency
	/// nor canBuyCurrency is true.
	/// </summary>
	public static bool isFreeCurrency { get { return isStarted && GetNow() < MoneyDate; } }
	public static bool canBuyCurrency { get { return isStarted && GetNow() > MoneyDate; } }
	public static int currency { get { return DataCore.Instance.holidayMoney; } }

	public enum Status {
		Started,
		StartedPurchseEnabled,
		Finished
	}
		
	public static bool FilterByName(string holidayName) {
		// An empty or null name always passes; the holiday name passes only in the free phase, not
		// the purchase phase.
		return string.IsNullOrEmpty(holidayName) || (CurrentStatus == Status.Started && holidayName == CURRENT_NAME);
	}

	public static void SetupDates(DateTime start, DateTime money, DateTime end) {
		SetupDatesInternal(start, money, end);
	}

	public static void Setup(Data data) {
		mCanGiveCount = data.canGiveCount;
		SetupDatesInternal(data.startDate, data.moneyDate, data.endDate);
	}

	public class Data
	{
		public int canGiveCount = 1;
		public DateTime startDate, moneyDate, endDate;
		
		public Data() {
			// Snapshots the current static settings, so a later Setup with this object changes
			// nothing.
			canGiveCount = mCanGiveCount;
			startDate = StartDate;
			moneyDate = MoneyDate;
			endDate = EndDate;
		}
		
		public Data(JsonObject json) {
			canGiveCount = json.GetInt("canGiveCount", 1);

			var date = json.GetString("dateStart", null);
			// The difference between the UTC and local clocks is added to each parsed server date;
			// in a zone at UTC+3 this delta is minus three hours. Keys that are missing or empty
			// leave the field at default(DateTime), not the current event dates.
			var serverTimeDelta = DateTime.UtcNow - DateTime.Now;
			if (!String.IsNullOrEmpty(date)) {
				startDate = StringConverter.ServerDateFromString(date) + serverTimeDelta;
			}
			date = json.GetString("dateMoney", null);
			if (!String.IsNullOrEmpty(date)) {
				moneyDate = StringConverter.ServerDateFromString(date) + serverTimeDelta;
			}
			date = json.GetString("dateEnd", null);
			if (!String.IsNullOrEmpty(date)) {
				endDate = StringConverter.ServerDateFromString(date) + serverTimeDelta;
			}
		}
		
		public Data(IInfoStorage storage) {
			canGiveCount = storage.GetInt32("canGiveCount", 1);
			// Missing storage keys fall back to the current static values rather than to fixed
			// defaults.
			startDate = storage.GetDateTime("dateStart", StartDate);
			moneyDate = storage.GetDateTime("dateMoney", MoneyDate);
			endDate = storage.GetDateTime("dateEnd", EndDate);
		}
		
		public void Store(IInfoStorage storage) {
			storage.SetNotDefaultValue("canGiveCount", canGiveCount);
			storage.SetNotDefaultValue("dateStart", startDate);
			storage.SetNotDefaultValue("dateMoney", moneyDate);
			storage.SetNotDefaultValue("dateEnd", endDate);
		}
		
	}

	public static void CheckForHolidayStop(IAsyncCallback<bool> ac) {
		// Without a DataCore the balance cannot be read, so the callback is failed rather than
		// answered.
		if (!DataCore.isDataCoreCreated()) {
			ac.Fail();
			return;
		}
		// Only after the event window has closed with unspent holiday money is the server told the
		// amount; in every other case the answer is false with no request.
		if (!isStarted && DataCore.Instance.holidayMoney > 0) {
			BackEndRequest.CallWithSession("holiday.complete", new {
				count = DataCore.Instance.holidayMoney
			}, json => {
				var isBonus = json.GetInt("isBonus", 0);
				log("holiday.complete isBonus=" + isBonus);
				// DataCore is checked again because this callback runs after the request returns.
				if (DataCore.isDataCoreCreated()) {
					DataCore.Instance.ResetHolidayMoneyToZero();
				}
				// The server's isBonus flag must equal 1 for success to be true; any other value,
				// or a missing flag (which defaults to 0), gives false.
				ac.Succeed(isBonus == 1);
			}, result => {
				logFail("holiday.complete");
				ac.Fail();
			});
		} else {
			ac.Succeed(false);
		}
	}

	private static void log(string message) {
		Log.Write("HolidayEvent", message);
	}
	
	private static void logFail(string message) {
		Log.Error("HolidayEvent FAILED: " + message);
	}

	private static void SetupDatesInternal(DateTime start, DateTime money, DateTime end) {
		StartDate = start;
		MoneyDate = money;
		EndDate = end;
		// The periodic check is installed only once, and only after the scene has finished
		// loading. Calls made before that still store the dates and run the immediate check below.
		if (SceneControl.Instance != null && SceneControl.Instance.loadingComplete && !isTimeInitialized) {
			// The predicate always returns true, and running it re-evaluates the phase against the
			// clock.
			Timer.WaitWhile(() => {
				UpdateLastCanBuyCurrency();
				return true;
			}, 60f);
			isTimeInitialized = true;
		}
		UpdateLastCanBuyCurrency();
	}

	private static bool UpdateLastCanBuyCurrency() {
		// Maps the phase to the same three values kept in lastIsFreeCurrency: null when not
		// started, otherwise whether we are before MoneyDate.
		var freeCurrency = isStarted ? (bool?)isFreeCurrency : null;
		// On the first call before the event starts, both sides are null, so nothing fires.
		if (freeCurrency != lastIsFreeCurrency) {
			lastIsFreeCurrency = freeCurrency;
			StateChanged.Fire();
			return true;
		} else {
			return false;
		}
	}

	[DebugMenu("Mechanics/Holiday", "Start", true)]
	private static void DebugMenu_Start() {
		// Puts the clock in the free phase, with the purchase phase starting in one day and five
		// seconds.
		SetupDates(DateTime.UtcNow - TimeSpan.FromDays(2), DateTime.UtcNow + TimeSpan.FromDays(1) + TimeSpan.FromSeconds(5), DateTime.UtcNow + TimeSpan.FromDays(4));
	}
	[DebugMenu("Mechanics/Holiday", "Start2", true)]
	private static void DebugMenu_Start2() {
		// Puts the clock in the purchase phase, two days before the end.
		SetupDates(DateTime.UtcNow - TimeSpan.FromDays(4), DateTime.UtcNow - TimeSpan.FromDays(2), DateTime.UtcNow + TimeSpan.FromDays(2));
	}
	[DebugMenu("Mechanics/Holiday", "10SecToEnd", true)]
	private static void DebugMenu_10SecToEnd() {
		// Purchase phase, with the event ending ten seconds from now.
		SetupDates(DateTime.UtcNow - TimeSpan.FromDays(3), DateTime.UtcNow - TimeSpan.FromDays(2), DateTime.UtcNow + TimeSpan.FromSeconds(10));
	}
	[DebugMenu("Mechanics/Holiday", "End", true)]
	private static void DebugMenu_End() {
		// Puts all three dates in the past, so isStarted is false and CheckForHolidayStop will
		// report any leftover money.
		SetupDates(DateTime.UtcNow - TimeSpan.FromDays(3), DateTime.UtcNow - TimeSpan.FromDays(2), DateTime.UtcNow - TimeSpan.FromDays(1));
	}

	private static DateTime GetNow() {
		return DateTime.UtcNow;
	}
}
