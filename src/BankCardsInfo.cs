/*
 * Keeps the bank's purchasable cards from the backend, plus an optional timed promotion and a
 * timed bank bonus, and exposes one shared instance through Info. UpdateCards requests bank.info,
 * LoadCardsInfo turns the reply into cards and absolute start times, and the constructor indexes
 * the cards by full and short product ID and writes them to a JSON file under the persistent data
 * path. TryLoadPreviousCardInfo reads that file back, renaming the saved keys to the server's
 * names so BankCardData parses both alike, and builds the shared instance if none exists.
 * ProvideContent routes a finished purchase to its card. Defining AQUALOG keeps the trace calls.
 */
#define AQUALOG

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALNOMEX;
using MiniJSON;
using UnityEngine;

public class BankCardsInfo
{
	/// <summary>
	/// Extra reward fraction while the bank bonus runs; the server sends hundredths, so 25 becomes
	/// 0.25. It stays 0 unless the constructor gets a start, a duration and a positive value
	/// together.
	/// </summary>
	float bankBonusValue;

	/// <summary>
	/// Built once on the first read of cardsArray and returned unchanged after that.
	/// </summary>
	BankCardData[] mCardsArray;
	const string SAVE_FILE_NAME = "BankCardsInfo.json";

	/// <summary>
	/// Server's donate_count; -1 when the instance was rebuilt from the saved file.
	/// </summary>
	int mPaysCount = -1;
	/// <summary>
	/// Cards keyed by full productID; mShortCards holds the same cards keyed by productIDShort.
	/// </summary>
	IDictionary<string, BankCardData> mCards;
	string[] mIdsArrayReal;
	static BankCardsInfo mInfo;
	static string mLastError;
	IDictionary<string, BankCardData> mShortCards;

	DateTime? mStartOfAction;
	/// <summary>
	/// Derived in the constructor as start plus duration; null when there is no promotion.
	/// </summary>
	DateTime? mEndOfAction;
	TimeSpan? mActionDuration;

	/// <summary>
	/// Starts at 1 and is replaced only by a successful UpdateCurrencyRate reply.
	/// </summary>
	public static float currencyRate = 1f;
	public static string currencySymbol = string.Empty;

	/// <summary>
	/// Raised with the new shared instance after each successful UpdateCards parse.
	/// </summary>
	public static event Action<BankCardsInfo> OnRefresh;

	private BankCardsInfo(IDictionary<string, BankCardData> cards, DateTime? startOfAction, TimeSpan? actionDuration,
						  int paysCount, DateTime? bankBonusStartTime = null, TimeSpan? bankBonusDuration = null, float bankBonusValue = 0)
	{
		if (cards == null)
			throw new ArgumentNullException("cards");

		// A promotion needs both a start and a duration or neither; exactly one of them throws.
		if (startOfAction.HasValue ^ actionDuration.HasValue)
			throw new ArgumentException("Incorrect action setup.");

		mCards = cards;
		// ToDictionary throws if two cards share a short ID, so short IDs must be unique.
		mShortCards = cards.Values.ToDictionary(c => c.productIDShort, c => c);

		mStartOfAction = startOfAction;
		mActionDuration = actionDuration;
		mPaysCount = paysCount;

		if(mStartOfAction != null)
			mEndOfAction = mStartOfAction + mActionDuration;

		// The bonus is kept only with all three parts and a positive value; otherwise the fields
		// stay null and 0, and IsBonusExists is false.
		if (bankBonusStartTime.HasValue && bankBonusDuration.HasValue && bankBonusValue > 0)
		{
			this.bankBonusStartTime = bankBonusStartTime;
			this.bankBonusDuration = bankBonusDuration;
			this.bankBonusValue = bankBonusValue;
		}

		// Every construction, from the server or from the saved file, rewrites the saved file with
		// the current cards.
		SaveCardInfo();
	}

	public ICollection<BankCardData> cards
	{
		get { 
			// An empty card set triggers TryLoadPreviousCardInfo, which reads the saved file and
			// may create the shared Info instance.
			if (mCards == null || mCards.Count == 0)
				TryLoadPreviousCardInfo();
			return mCards.Values;
		} 
	}

	public BankCardData[] cardsArray
	{
		get
		{
			if (mCardsArray != null)
				return mCardsArray;

			if (mCards == null || mCards.Count == 0)
				TryLoadPreviousCardInfo();

			mCardsArray = new List<BankCardData>(mCards.Values).ToArray();
			return mCardsArray;
		}
	}


	public int PaysCount
	{
		get{ return mPaysCount; }
	}

	void SaveCardInfo()
	{
		var path = Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);

		var dic = new Dictionary<string, object>();
		var list = new List<Dictionary<string, object>>();

		foreach (var card in mCards.Values)
		{
			// These keys are the ones TryLoadPreviousCardInfo reads back: the base price goes
			// under priceDiscount, flags become 1 or 0, and productType is turned back into its
			// currency code string.
			list.Add(new Dictionary<string, object>
			{
				{"active", card.active ? 1 : 0},
				{"priceDiscount", card.priceBase},
				{"price", card.priceReal},
				{"productID", card.productID},
				{"productIDShort", card.productIDShort},
				{"productType", BankCardData.CurrencyCode[card.productType]},
				{"thebest", card.thebest ? 1 : 0},
				{"totalValue", card.totalValue},
				{"valueDiscount", card.valueDiscount},
				{"holidayBonus", card.holidayBonus},
			});
		}

		dic.Add("Cards", list);
		string json = Json.Serialize(dic);
		// Deleting first makes the write replace the previous file.
		if (File.Exists(path))
			File.Delete(path);
		File.WriteAllText(path, json, System.Text.Encoding.UTF8);
	}

	public static BankCardData[] TryLoadPreviousCardInfo()
	{
		var path = Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
		var list = new List<BankCardData>();

		// A missing file gives an empty array and no instance.
		if (File.Exists(path))
		{
			string serializedObject = File.ReadAllText(path, System.Text.Encoding.UTF8);


			object content = null;
			try
			{
				content = Json.Deserialize(serializedObject);
			}
			catch (Exception)
			{
				Log.Warning("[BankCardsInfo] Error while geting metainfo!");
				File.Delete(path);
				return list.ToArray();
			}
			var rep = content as IDictionary<string,object>;

			// Anything other than an object holding a Cards list yields an empty array.
			if (rep != null && rep.ContainsKey("Cards"))
			{
				var cards = rep["Cards"] as IList<object>;
				if (cards == null)
					return list.ToArray();

				foreach (var cardObject in cards)
				{
					var card = cardObject as IDictionary<string, object>;

					if (card == null) continue;

					// Maps saved names back to server names, e.g. saved priceDiscount becomes
					// price_base; files saved without holidayBonus get 0.
					var serverCard = new Dictionary<string, object>
					{
						{"type", card["productType"]},
						{"value", card["totalValue"]},
						{"price", card["price"]},
						{"active", card["active"]},
						{"thebest", card["thebest"]},
						{"id_full", card["productID"]},
						{"id", card["productIDShort"]},
						{"value_base", card["valueDiscount"]},
						{"price_base", card["priceDiscount"]},
						{"holiday_bonus", card.ContainsKey("holidayBonus")?card["holidayBonus"]:0},
					};

					// The second argument is false here and true for server cards in
					// LoadCardsInfo.
					var bankCardData = new BankCardData(serverCard, false);
					list.Add(bankCardData);
				}

				// init empty BankCardsInfo
				if(Info == null)
				{
					var cardsInfo = new Dictionary<string, BankCardData>();
					foreach (var item in list)
					{
						// Add throws if two saved cards share a productID.
						cardsInfo.Add(item.productID, item);
					}
					// Only made when no shared instance exists, with no promotion and a pays count
					// of -1; its constructor writes the file again.
					mInfo = new BankCardsInfo(cardsInfo, null, null, -1);
				}
			}

		}
		return list.ToArray();
	}

	#region IDictionary<string,BankCardData> implementation
	public ICollection<string> ids
	{
		get { return mCards.Keys; }
	}


	public string[] idsArrayReal
	{
		get
		{
			if (mIdsArrayReal != null)
				return mIdsArrayReal;

			// Holds every key of mCards and is cached after the first read.
			mIdsArrayReal = new List<string>(mCards.Keys).ToArray();
			var realCards = (from pair in mCards where pair.Value.typePay == eTypePay.PAY_REAL select  pair.Key).ToArray();

			return mIdsArrayReal;
		}
	}


	public bool Contains(string id)
	{
		return mCards.ContainsKey(id);
	}

	public BankCardData GetById(string id)
	{
		BankCardData card;
		if (mCards.TryGetValue(id, out card))
			return card;
		return null;
	}

	public BankCardData GetByIdShort(string id)
	{
		BankCardData bankCard;
		// TryGetValue leaves null when the short ID is unknown.
		mShortCards.TryGetValue(id, out bankCard);
		return bankCard;

	}
	#endregion


	#region Action related
	public DateTime? startOfAction { get { return mStartOfAction; } }

	public DateTime? endOfAction { get { return mEndOfAction; } }

	public bool isActionActive
	{
		get
		{
			if (!endOfAction.HasValue)
				return false;
			// Active only while the end lies after the current UTC time; no promotion means
			// inactive.
			return endOfAction.Value > DateTime.UtcNow;
		}
	}

	public TimeSpan? actionDuration
	{
		get
		{
			if (!isActionActive) return null;
			return mActionDuration;
		}
	}

	public TimeSpan? actionRemain
	{
		get
		{
			if (!isActionActive) return null;
			return endOfAction.Value - DateTime.UtcNow;
		}
	}

	public double? actionProgress
	{
		get
		{
			if (!isActionActive) return null;

			// Elapsed share of the promotion: start 10:00, duration 2 h, now 10:30 gives 1800 /
			// 7200 = 0.25, clamped to 0..1.
			var progress = (DateTime.UtcNow - mStartOfAction.Value).TotalSeconds / mActionDuration.Value.TotalSeconds;

			if (progress > 1) return 1;
			if (progress < 0) return 0;
			return progress;
		}
	}

	#endregion


	#region Bank Bonus

	DateTime? bankBonusStartTime;
	TimeSpan? bankBonusDuration;

	/// <summary>
	/// Also false once the finish time has passed, though the stored values remain.
	/// </summary>
	public bool IsBonusExists { get { return bankBonusStartTime != null && bankBonusDuration != null && bankBonusValue > 0 && BonusFinishTime > DateTime.UtcNow; } }

	public float BonusValue { get { return bankBonusValue; } }

	public DateTime BonusStartTime { get { return bankBonusStartTime ?? DateTime.MinValue; } }

	public TimeSpan BonusDuration { get { return bankBonusDuration ?? TimeSpan.Zero; } }

	/// <summary>
	/// Goes negative after the bonus ends; zero when no bonus was set.
	/// </summary>
	public TimeSpan BonusRemaining { get { return bankBonusStartTime != null && bankBonusDuration != null ? (BonusStartTime + BonusDuration) - DateTime.UtcNow : TimeSpan.Zero; } }

	public DateTime BonusFinishTime { get { return bankBonusStartTime != null && bankBonusDuration != null ? (BonusStartTime + BonusDuration) : DateTime.MinValue; } }
	#endregion


	public static BankCardsInfo Info
	{
		get { return mInfo; }
	}

	public static string LastError
	{
		get { return mLastError; }
	}

	/// <summary>
	/// Sets the paid price and currency code on the card before delivering it.
	/// </summary>
	public static void ProvideContent(string productId, float priceValue, string currencyCode)
	{
		// With no shared instance or an unknown ID the purchase is only logged and nothing is
		// delivered.
		var card = Info != null ? Info.GetById(productId) : null;
		if (card == null)
		{
			Log.Error("BankCardsInfo provide content error - product id not found: " + productId);
			return;
		}
		card.priceValue = priceValue;
		card.currencyCode = currencyCode;
		card.ProvideContent();
	}

	public static void ProvideContent(string productId)
	{
		var card = Info != null ? Info.GetById(productId) : null;
		if (card == null)
		{
			Log.Error("BankCardsInfo provide content error - product id not found: " + productId);
			return;
		}
		card.ProvideContent();
	}

	static bool PromoOnePlusOneShown
	{
		// Stored in DataVault, so the promotion window is shown at most once across sessions.
		get { return DataVault.GetBoolean("PromoOnePlusOneShown", false); }
		set { DataVault.SetValue("PromoOnePlusOneShown", value); }
	}

	public static void UpdateCurrencyRate(string curId, Action onSuccess, Action onError)
	{
		BackEndRequest.Call("currency.rate", new { cur = curId },
			x =>
			{
				// onSuccess fires only when the reply holds a non-null rate; a reply without it
				// calls neither callback.
				if (x.Contains("rate") && x["rate"] != null)
				{
					currencyRate = x.GetFloat("rate", 0f);
					onSuccess.Fire();
				}
			},
			x =>
			{
				trace("currency.rate error" + x);
				onError.Fire();
			});
	}

	public static void UpdateCards(Action<BankCardsInfo> onSuccess = null, Action<string> onError = null)
	{
		Action<JsonObject> onResult = result =>
		{
			trace("UpdateCards refr");
			try
			{
				trace("UpdateCards load+");
				// A parse failure is passed to onError and rethrown, so OnRefresh and onSuccess
				// are not raised for it.
				mInfo = LoadCardsInfo(result);
				trace("UpdateCards load-");
			}
			catch (Exception e)
			{
				Log.Error("Bank.Info error: {0}", e.Message);
				onError.Fire(e.Message);
				throw;
			}
			trace("UpdateCards OnRefresh");
			OnRefresh.Fire(mInfo);
			trace("UpdateCards onSuccess");
			onSuccess.Fire(mInfo);
			trace("UpdateCards done!");

			// The promotion window is queued only while the action runs, before it was ever shown,
			// and after scene loading has finished.
			if (mInfo.isActionActive && !PromoOnePlusOneShown && SceneControl.Instance != null && SceneControl.Instance.loadingComplete)
			{
				WindowsController.EnqueueWindow(Prefabs.wndActionBank100, null, false, null, null);
				PromoOnePlusOneShown = true;
			}
		};

		Action<BackEndResult> onFail = result =>
		{
			// The failure message is kept in LastError for later reads.
			mLastError = result.fatalError.Message;
			Log.Error("Bank.Info error: {0}", mLastError);
			onError.Fire(mLastError);
		};

		trace("UpdateCards, begin request!");
		// The request sends the player's current level.
		BackEndRequest.CallWithSession("bank.info", new { level = DataCore.Instance.level }, onResult, onFail);
	}

	/// <summary>
	/// Calls to trace are dropped unless AQUALOG is defined, as it is at the top of this file.
	/// </summary>
	[System.Diagnostics.Conditional("AQUALOG")]
	static void trace(string text)
	{
		Log.Write("BankCardsInfo", text);
	}

	static BankCardsInfo LoadCardsInfo(JsonObject result)
	{
		Log.Write("BankCardsInfo", "LoadCardsInfo\n{0}", result);

		// These casts throw on missing or mistyped fields, and numbers must arrive as long.
		var cardsData = (IDictionary)result["cards"];
		var cards = new Dictionary<string, BankCardData>();
		DateTime? startOfAction = null;
		TimeSpan? actionDuration = null;

		foreach (var key in cardsData.Keys)
		{
			var card = new BankCardData((IDictionary)cardsData[key], true);
			// A duplicate productID throws here.
			cards.Add(card.productID, card);
		}

		int paysCount = (int)(long)result["donate_count"];

		if (result.Contains("promo") && result["promo"] != null)
		{
			var promo = (IDictionary)result["promo"];
			double period = (long)promo["period"];
			double remain = (long)promo["remain"];
			actionDuration = TimeSpan.FromSeconds(period);
			// The server gives seconds left, so start = now + remain - period; period 86400 and
			// remain 3600 put the start 23 hours ago and the end one hour from now.
			startOfAction = DateTime.UtcNow.AddSeconds(remain).Subtract(actionDuration.Value);
		}

		DateTime? bonusStartTime = null;
		TimeSpan? bonusDuration = null;
		float bonusValue = 0f;

		if (result.Contains("bank_bonus"))
		{
			var bonus = (IDictionary)result["bank_bonus"];
			double period = (long)bonus["period"];
			double remain = (long)bonus["remain"];
			// bonus_value arrives in hundredths: 150 becomes 1.5.
			bonusValue = (long)bonus["bonus_value"] / 100f;
			bonusDuration = TimeSpan.FromSeconds(period);
			bonusStartTime = DateTime.UtcNow.AddSeconds(remain).Subtract(bonusDuration.Value);
		}

		return new BankCardsInfo(cards, startOfAction, actionDuration, paysCount, bonusStartTime, bonusDuration, bonusValue);
	}
}

// format:
//	cards[{
// 			active<uint>: hide in shop if 0
// 			price<float>: RUB (2 decimal digits)
// 			priceDiscount<float>: RUB (2 decimal digits)
// 			productID<string>: bankF1c
// 			productIDShort<string>: 1c
// 			productType<string>: RUB || GEM || COIN
// 			thebest<uint>: isTheBestOne
// 			totalValue<uint>: total value taking into account (100)%
// 			valueDiscount<uint>: base value without bonus
// 			holidayBonus<allt>: bonus rate
// }, ...]
// 	donate_count<long> - donations for level count
// 	promo<struct {
// 		period<long> - promotion duration in seconds
// 		remain<long> - seconds left to the end of promotion
// 	}|null>
// }
