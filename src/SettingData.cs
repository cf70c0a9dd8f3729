/*
 * Reads the packed game-constants asset into a list of typed name/value entries and copies the
 * values into the shared DataCore instance, HolidayEvent and this class's static fields. Init
 * calls LoadData once, then pulls each setting by name through the typed lookup helpers, which log
 * a warning and fall back to a default when a name is absent. Coin amounts are multiplied by ten
 * when the "price" A/B value is "b". Starting balances are replaced only while DataCore still
 * holds negative values.
 */
using ALNOMEX;
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SettingData
{
	/// <summary>
	/// Cached DataCore.Instance, assigned at the start of Init and null until then.
	/// </summary>
	static DataCore dataCore = null;

	/// <summary>
	/// Filled by Init from three separate keys, each defaulting to 2.0 when missing.
	/// </summary>
	public static float[] dolphinStrikedPrice;
	public static float inventoryActionStrikedPrice;

	/// <summary>
	/// Resource name passed to CGResourceLoader.Load by Init, without an extension.
	/// </summary>
	public const string fileName = "gameconsts";

	#region Init
	public static void Init(Hashtable plist)
	{
		Log.Trace("SettingData.Init()");

		dataCore = DataCore.Instance;
	
		List<GameSettingsDataItem> data = LoadData(fileName);
		
		// An empty list comes back when the asset is missing or declares zero entries; Init still
		// continues, and every lookup below then falls back.
		if (data.Count <= 0)
			Debug.LogError("Game constants loading problem");

		dolphinStrikedPrice = new float[3];
		dolphinStrikedPrice[0] = floatValue(ref data, "f_dolphin_striked_price_0", 2.0f);
		dolphinStrikedPrice[1] = floatValue(ref data, "f_dolphin_striked_price_1", 2.0f);
		dolphinStrikedPrice[2] = floatValue(ref data, "f_dolphin_striked_price_2", 2.0f);

		inventoryActionStrikedPrice = floatValue(ref data, "f_inventory_action_striked_price", 3.0f);
		
		// arrInt returns the loaded entry's own list, so the multiplication below changes it in
		// place; under price variant "b" a reward of 50 becomes 500.
		dataCore.levelsCoinsRewards = arrInt(ref data, "ai_LevelsCoinsReward");
		if (ABTester.GetValue("price").ToLower().Equals("b"))
		{
			for (int i = 0; i < dataCore.levelsCoinsRewards.Count; i++)
			{
				dataCore.levelsCoinsRewards[i] *= 10;
			}
		}
		dataCore.levelsRubiesRewards = arrInt(ref data, "ai_LevelsRubiesReward");
		dataCore.availibleStorageCells = intValue(ref data, "i_StorageStartCellsCount");
		dataCore.availibleStorageCellsOnStart = dataCore.availibleStorageCells;
		dataCore.FLOWER_GENERATION_TIMER_SECONDS_PERIOD = intValue(ref data, "i_FlowerGenerationTimerSecondsPeriod");
		dataCore.FLOWER_GENERATION_MAX_DAYS_TIMEOUT = intValue(ref data, "i_FlowerGenerationMaxDaysTimeout");
		dataCore.collectionDropFactor = floatValue(ref data, "f_collection_drop_factor", 1f);

		// The setting is in minutes and converted to seconds here, e.g. 30 becomes 1800; a missing
		// key gives 0.
		dataCore.aqMaxSeconds = intValue(ref data, "i_aq_max_tics") * 60;
		dataCore.aqSellDropFactor = floatValue(ref data, "f_aq_sell_drop_factor", 0.05f);
		dataCore.aqProfitFromBusinessDropFactor = floatValue(ref data, "f_aq_profit_from_business_drop_factor", 0.1f);
		dataCore.aqHappyMaxDropFactor = floatValue(ref data, "f_aq_happy_max_drop_factor", 0.1f);
		dataCore.aqHappyAnyDropFactor = floatValue(ref data, "f_aq_happy_any_drop_factor", 0.2f);
		dataCore.aqDestroyGarbageDropFactor = floatValue(ref data, "f_aq_destroy_garbage_drop_factor", 0.08f);
		dataCore.aqCollectFlowersDropFactor = floatValue(ref data, "f_aq_collect_flowers_drop_factor", 0.05f);
		dataCore.aqClickDropFactor = floatValue(ref data, "f_aq_click_drop_factor", 0.2f);
		dataCore.aqUpgradeHouseDropFactor = floatValue(ref data, "f_aq_upgrade_house_drop_factor", 0.05f);
		dataCore.aqMQUnusedProduction = floatValue(ref data, "f_aq_unused_production_drop_factor", 0.5f);
		dataCore.aqMQUnusedProductionMinimalProductPrice = intValue(ref data, "i_aq_unused_production_minimal_price", 80);
		dataCore.aqMQUnusedProductionMinutesSinceLastProduct = intValue(ref data, "i_aq_unused_production_minutes_since_last_product", 120);
		dataCore.aqEcoBeautyDropFactor = floatValue(ref data, "f_aq_eco_beauty_drop_factor", 0.04f);
		dataCore.aqEcoProgressDropFactor = floatValue(ref data, "f_aq_eco_progress_drop_factor", 0.01f);
		dataCore.aqEcoPerfectDropFactor = floatValue(ref data, "f_aq_eco_perfect_drop_factor", 0.02f);
		dataCore.aqEcoCleanupDropFactor = floatValue(ref data, "f_aq_eco_cleanup_drop_factor", 0.03f);
		dataCore.aqEcoDisasterDropFactor = floatValue(ref data, "f_aq_eco_disaster_drop_factor", 0.02f);

		// Repeat times are keyed by task type; only these two types are set here.
		dataCore.questTaskRepeatTimes[TaskData.eTaskType.joinToGroup] = intValue(ref data, "i_social_quest_repeat_time");
		dataCore.questTaskRepeatTimes[TaskData.eTaskType.helpFriends] = intValue(ref data, "i_friends_quest_repeat_time");

		dataCore.happinessBalanceFactor = floatValue(ref data, "f_happinessBalanceFactor", 10.0F);
		dataCore.happinessBalanceFactorAfterFirstUnhappy = floatValue(ref data, "f_happinessBalanceFactorAfterFirstUnhappy", 3.0F);

		dataCore.secondsAssumeBuildingIdle = intValue(ref data, "i_time_prod_idle");

		// Only negative values are replaced with configured defaults; zero or positive values are
		// left as they are.
		if (dataCore.ecology < 0)
			dataCore.ecology = intValue(ref data, "i_default_parameters_Ecology");
		if (dataCore.coins < 0)
		{
			// AddCoins receives a difference, so the current value plus the difference equals the
			// default; e.g. coins -1, default 500 under variant "b": 500 × 10 - (-1) = 5001, and
			// -1 + 5001 = 5000.
			float coinsDiff =
				intValue(ref data, "i_default_parameters_Coins") *
				(ABTester.GetValue("price").ToLower().Equals("b") ? 10 : 1) - dataCore.coins;

			DataCore.AddCoins(coinsDiff);
		}
		if (dataCore.rubies < 0)
			DataCore.AddRubies(intValue(ref data, "i_default_parameters_Rubies") - dataCore.rubies);
		if (dataCore.holidayMoney < 0)
			dataCore.ResetHolidayMoneyToZero();

		List<int> StorageCells = arrInt(ref data, "ai_StorageCells");
		List<int> StorageCellsPriceCoins = arrInt(ref data, "ai_StorageCellsPriceCoins");
	
		if (ABTester.GetValue("price").ToLower().Equals("b"))
		{
			for (int i = 0; i < StorageCellsPriceCoins.Count; i++)
			{
				StorageCellsPriceCoins[i] *= 10;
			}
		}

		List<int> StorageCellsPriceRubies = arrInt(ref data, "ai_StorageCellsPriceRubies");
		// Builds one upgrade item per entry of ai_StorageCells. A positive ruby price wins over a
		// coin price at the same index; an index that is missing from both price lists or holds
		// zeros gives price 0 with isRubies false. E.g. cells [10, 20], coins [0, 500], rubies
		// [5]: item 0 costs 5 rubies, item 1 costs 500 coins.
		for (int i = 0; i < StorageCells.Count; i++)
		{
			bool isRubies = false;
			int corectPrice = 0;
			if (StorageCellsPriceRubies.Count > i &&
					StorageCellsPriceRubies[i] > 0)
			{
				isRubies = true;
				corectPrice = StorageCellsPriceRubies[i];
			}
			else if (StorageCellsPriceCoins.Count > i &&
					StorageCellsPriceCoins[i] > 0)
				corectPrice = StorageCellsPriceCoins[i];

			DataCore.StorageUpgradeItem item =
					new DataCore.StorageUpgradeItem(StorageCells[i],
													isRubies,
													corectPrice);
			// Items are appended to storageUpgradeItems; existing contents are not cleared.
			dataCore.storageUpgradeItems.Add(item);
		}

		dataCore.daylyRewards = arrInt(ref data, "ai_DailyBonus");

		// Each value must be exactly in yyyy-MM-dd form, or ToDateTime throws.
		DateTime start = ToDateTime(stringValue(ref data, "s_holiday_start", "2015-10-21")),
			money = ToDateTime(stringValue(ref data, "s_holiday_money", "2015-11-01")),
			end = ToDateTime(stringValue(ref data, "s_holiday_end", "2015-11-09"));
		HolidayEvent.SetupDates(start, money, end);

		// The built-in table is used only when the key is missing; it is copied into a new list
		// and then turned into an array.
		dataCore.productionMiniQuestsPerLevel = 
				arrInt(ref data, "ai_LevelsMaxProductMiniQuests", new int[] {
				   0, 0, 0, 0, 0, 1, 1, 2, 2, 2,
				   2, 3, 3, 3, 3, 3, 4, 4, 4, 4,
				   4, 4, 4, 4, 4, 5
			   }).ToArray();
		dataCore.cancelMiniQuestRubies = intValue(ref data, "i_cancel_miniquest_price_rubies", 1);
		dataCore.regenMiniQuestWaitMinutes = intValue(ref data, "i_regen_miniquest_wait_minutes", 5);
		dataCore.productionQuestTimeMultiplier = floatValue(ref data, "f_production_quest_time_factor", 3f);
		
		// Rates measured in coins get the variant "b" factor of ten, while the
		// holiday-token-to-ruby rate does not; e.g. the default 100 coins per ruby becomes 1000.
		int coinsPerRuby = intValue(ref data, "i_ruby_to_coins", 100) * 
								(ABTester.GetValue("price").ToLower().Equals("b") ? 10 : 1);
		int coinsPerHolidayToken = intValue(ref data, "i_holiday_to_coins", 100) *
								(ABTester.GetValue("price").ToLower().Equals("b") ? 10 : 1);
		int rubiesPerHolidayToken = intValue(ref data, "i_holiday_to_ruby", 1);
		DataCore.SetMoneyExchangeValues(coinsPerRuby, coinsPerHolidayToken, rubiesPerHolidayToken);

		DataCore.questBeforeRating = stringValue(ref data, "s_quest_before_rating", "l6q2");

		// The current value is passed as the default, so a missing key leaves gemsOFF and
		// gemsAvailLevel unchanged; any nonzero setting sets gemsOFF to true.
		dataCore.gemsOFF =
			(intValue(ref data, "i_gemsOFF", dataCore.gemsOFF ? 1 : 0) == 0) ? false : true;
		dataCore.gemsAvailLevel =
			intValue(ref data, "i_gemsAvailLevel", dataCore.gemsAvailLevel);
	}

	/// <summary>
	/// The invariant culture keeps device locale from affecting parsing; input not matching the
	/// pattern throws FormatException.
	/// </summary>
	public static DateTime ToDateTime(string str)
	{
		return DateTime.ParseExact(str, "yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Finds the first entry with this name; if one exists but holds another type, the cast throws
	/// InvalidCastException instead of falling back. The int, string and array helpers behave the
	/// same way.
	/// </summary>
	static float floatValue(ref List<GameSettingsDataItem> items, string name, float defaultValue = 0) {
		GSDataFloat gs = (GSDataFloat)items.Find(x => x.dataName == name);
		if (gs != null)
			return gs.dataValue;
		else
		{
			Debug.LogWarning(name + " - NOT FOUND, use default value = " + defaultValue);
			return defaultValue;
		}
	}

	static int intValue(ref List<GameSettingsDataItem> items, string name, int defaultValue = 0)
	{
		GSDataInt gs = (GSDataInt)items.Find(x => x.dataName == name);
		if (gs != null)
			return gs.dataValue;
		else
		{
			Debug.LogWarning(name + " - NOT FOUND, use default value = " + defaultValue);
			return defaultValue;
		}
	}

	static string stringValue(ref List<GameSettingsDataItem> items, string name)
	{
		return stringValue(ref items, name, string.Empty);
	}

	static string stringValue(ref List<GameSettingsDataItem> items, string name, string defaultValue)
	{
		GSDataString gs = (GSDataString)items.Find(x => x.dataName == name);
		if (gs != null)
			return gs.dataValue;
		else
		{
			Debug.LogWarning(name + " - NOT FOUND, use default value = " + defaultValue);
			return defaultValue;
		}
	}

	/// <summary>
	/// Unlike the scalar helpers, a missing key yields null unless a default array is given; for a
	/// found key the entry's own list is returned, not a copy.
	/// </summary>
	public static List<int> arrInt(ref List<GameSettingsDataItem> items, string name, int[] defaultValue = null)
	{
		GSDataIntArray gs = (GSDataIntArray)items.Find(x => x.dataName == name);
		if (gs != null)
			return gs.dataValue;
		else
		{
			Debug.LogWarning(name + " - NOT FOUND");
			return defaultValue == null ? null : new List<int>(defaultValue);
		}
	}

	#endregion

	#region LoadData
	/// <summary>
	/// Layout: an Int32 entry count; then, per entry, an Int32 type code, a length-prefixed name
	/// string and a value shaped by the type; then a trailing Int32 checksum. Returns an empty list
	/// when the asset cannot be loaded.
	/// </summary>
	public static List<GameSettingsDataItem> LoadData(string fName)
	{
		List<GameSettingsDataItem> data = new List<GameSettingsDataItem>();

		TextAsset textData = CGResourceLoader.Load(fName) as TextAsset;
		if (textData != null)
		{
			Stream str = new MemoryStream(textData.bytes);
			BinaryReader reader = new BinaryReader(str);

			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				//-------- check type ---------------
				int dataType = reader.ReadInt32();
				string dataName = reader.ReadString();
				// A type code outside the four cases adds no entry and reads no value bytes.
				switch( (GameSettingsDataItem.settingsDataType) dataType)
				{
				case GameSettingsDataItem.settingsDataType.SETTINGS_INT:
					GSDataInt gsInt = new GSDataInt();
					gsInt.dataName = dataName;
					gsInt.dataValue = reader.ReadInt32();
					data.Add (gsInt);
					break;

				case GameSettingsDataItem.settingsDataType.SETTINGS_FLOAT:
					GSDataFloat gsFloat = new GSDataFloat();
					gsFloat.dataName = dataName;
					gsFloat.dataValue = reader.ReadSingle();
					data.Add (gsFloat);
					break;

				case GameSettingsDataItem.settingsDataType.SETTINGS_INTARRAY:
					GSDataIntArray gsIntArray = new GSDataIntArray();
					gsIntArray.dataName = dataName;
					// An array carries its own Int32 length followed by that many Int32 values.
					int arrCount = reader.ReadInt32(); //cells count
					for( int j = 0; j < arrCount; j++ ) //items
					{
						gsIntArray.dataValue.Add ( reader.ReadInt32() );
					}
					data.Add (gsIntArray);
					break;
					
				case GameSettingsDataItem.settingsDataType.SETTINGS_STRING:
					GSDataString gsStr = new GSDataString();
					gsStr.dataName = dataName;
					gsStr.dataValue = reader.ReadString();
					data.Add (gsStr);
					break;
				}
			}
			
			// Checking CRC
			uint crc = (uint)reader.ReadInt32();
			// The checksum covers every byte except the final four, which hold the stored value; a
			// mismatch is only logged, and the parsed entries are still returned.
			uint computeCRC = Crc32.ComputeChecksum(textData.bytes, 0, textData.bytes.Length-4, 0);
			
			if (computeCRC != crc)
			{
				Debug.LogError("READ GAME SETTINGS ERROR");
			}else {
				Log.Trace("READ GAMESETTINGS - ok");
			}

		}
		else
		{
			Debug.LogError ("not found file:gameconsts");
		}

		return data;
	}
	#endregion
}
