// Building config record: one entry of the "Buildings" table of the Config plist.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public class BuildingData
{
	public string Name { get; private set; }
	public int Id { get; private set; }
	public string Image { get; private set; }
	public BuildingTypeEnum BuildType { get; private set; }
	public BuildingColorEnum Color { get; private set; }
	public string Group { get; private set; }
	public int MinLevel { get; private set; }
	public int CostGameMoney { get; private set; }
	public int CostRealMoney { get; private set; }
	public int CostHolidayMoney { get; private set; }
	public int Ecology { get; private set; }
	public int HappinessProfit { get; private set; }
	public int HappinessTimeProfit { get; private set; }
	public int HappinessRadiusX { get; private set; }
	public int HappinessRadiusY { get; private set; }
	public int BuildingTime { get; private set; }
	public int UpgradeTime { get; private set; }
	public int ProductionTime { get; private set; }
	public int EarnSilverBuilding { get; private set; }
	public bool GiveTerritoryAsBonus { get; private set; }
	public bool StoreVisible { get; private set; }
	public int maxCount { get; private set; }
	// Until when a time-limited building is offered (local time); always for the others.
	public DateTime VisibleDateEnd { get; private set; }
	public List<int> EarnSilverProduction { get; private set; }
	public List<int> Upgrades { get; private set; }
	public List<int> UpgradesLvl { get; private set; }
	public List<string> Items { get; private set; }
	public List<string> Productions { get; private set; }
	public List<int> MaxCountLevels { get; private set; }
	public List<int> MaxCountLevelsValue { get; private set; }
	public List<int> AdditionalSlotPrices { get; private set; }
	// Gem stone slots of the building (none unless the config gives some), at most TileBuilding.GEM_SLOTS.
	public int GemStonesSlots { get; private set; }

	// Null for a name that is no building (an award's gift is tried as a building first).
	public static BuildingData ObjectByName(string name) { BuildingData b; return DataCore.Instance.buildData.TryGetValue(name, out b) ? b : null; }

	public static Dictionary<string, BuildingData> ParseBuildings(Hashtable plist)
	{
		Dictionary<string, BuildingData> items = new Dictionary<string, BuildingData>();
		if (plist == null || !plist.Contains("Buildings"))
			return items;

		bool priceB = ABTester.GetValue("price").ToLower().Equals("b");
		foreach (DictionaryEntry kvpair in (Hashtable)plist["Buildings"])
		{
			Hashtable d = (Hashtable)kvpair.Value;
			BuildingData b = new BuildingData();
			b.Name = (string)kvpair.Key;
			b.Id = Int(d, "Id", 0);
			if (d.ContainsKey("Image"))
				b.Image = Path.GetFileNameWithoutExtension((string)d["Image"]);
			else
				b.Image = b.Name;
			b.BuildType = StringConverter.TryToEnum<BuildingTypeEnum>(Str(d, "Type", "NONE"), BuildingTypeEnum.NONE);
			b.Color = StringConverter.TryToEnum<BuildingColorEnum>(Str(d, "Color", "NONE"), BuildingColorEnum.NONE);
			b.Group = Str(d, "Group", null);
			b.MinLevel = Int(d, "MinLevel", 1);
			// Coin amounts are scaled by ten in price group "b", as in TechnologyData and SettingData.
			b.CostGameMoney = Int(d, "CostGameMoney", 0) * (priceB ? 10 : 1);
			b.CostRealMoney = Int(d, "CostRealMoney", 0);
			b.CostHolidayMoney = Int(d, "CostHolidayMoney", 0);
			b.Ecology = Int(d, "Ecology", 0);
			b.HappinessProfit = Int(d, "HappinessProfit", 0);
			b.HappinessTimeProfit = ParseSecondsFromDate(Str(d, "HappinessTimeProfit", "0"));
			b.HappinessRadiusX = Int(d, "HappinessRadiusX", 0);
			b.HappinessRadiusY = Int(d, "HappinessRadiusY", 0);
			b.BuildingTime = ParseSecondsFromDate(Str(d, "BuildingTime", "0"));
			b.UpgradeTime = ParseSecondsFromDate(Str(d, "UpgradeTime", "0"));
			b.ProductionTime = ParseSecondsFromDate(Str(d, "ProductionTime", "0"));
			b.EarnSilverBuilding = Int(d, "EarnSilverBuilding", 0) * (priceB ? 10 : 1);
			b.GiveTerritoryAsBonus = Bool(d, "GiveTerritoryAsBonus", false);
			b.StoreVisible = Bool(d, "StoreVisible", true);
			b.maxCount = Int(d, "MaxCount", int.MaxValue);
			b.VisibleDateEnd = DateTime.MaxValue;
			DateTime visibleEnd;
			if (d.ContainsKey("VisibleDateEnd"))
				b.VisibleDateEnd = d["VisibleDateEnd"] is DateTime ? ((DateTime)d["VisibleDateEnd"]).ToLocalTime()
					: DateTime.TryParse(d["VisibleDateEnd"] + "", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out visibleEnd) ? visibleEnd : DateTime.MaxValue;
			b.EarnSilverProduction = IntList(d, "EarnSilverProduction", priceB ? 10 : 1);
			b.Upgrades = IntList(d, "Upgrades", priceB ? 10 : 1);
			b.UpgradesLvl = IntList(d, "UpgradesLvl", 1);
			b.Items = StrList(d, "Items");
			b.Productions = StrList(d, "Productions");
			b.MaxCountLevels = IntList(d, "MaxCountLevels", 1);
			b.MaxCountLevelsValue = IntList(d, "MaxCountLevelsValue", 1);
			b.AdditionalSlotPrices = IntList(d, "AdditionalSlotPrices", 1);
			b.GemStonesSlots = Math.Max(0, Math.Min(Int(d, "GemStonesSlots", 0), TileBuilding.GEM_SLOTS));
			items.Add(b.Name, b);
		}
		return items;
	}

	public string localizedName { get { return Localize.Text("build_" + Name + "_name"); } }
	public string localizedDescription { get { return Localize.Text("build_" + Name + "_description"); } }

	public bool AllowedByLevel { get { return MinLevel <= DataCore.Instance.level; } }

	public bool IsStoreVisible() { return StoreVisible && VisibleDateEnd > DateTime.Now && (CostHolidayMoney == 0 || HolidayEvent.isStarted); }

	public bool IsFlag() { return Group == "flag"; }

	// Offered to the player now: the level allows it and the store shows it.
	public bool CanBuild() { return AllowedByLevel && IsStoreVisible(); }

	// Upgrades[level] is the coin price of the step from level to level + 1 (0 when there is none).
	public int upgradeGameMoney(int level)
	{
		int next = level + 1;
		return next < Upgrades.Count ? Upgrades[next] : 0;
	}

	public Price GetBuildPrice()
	{
		if (CostRealMoney > 0) return new Price(MoneyType.RUBIES, CostRealMoney);
		if (CostHolidayMoney > 0) return new Price(MoneyType.HOLIDAY, CostHolidayMoney);
		return new Price(MoneyType.COINS, CostGameMoney);
	}

	// The build price lowered by the running promo discount (a negative fraction of the price: -0.5 halves it).
	public Price GetPriceIncludeDiscount()
	{
		Price price = GetBuildPrice();
		float discount;
		if (DataCore.Instance.promos != null && DataCore.Instance.promos.IsDiscounted(Name, out discount) && discount < 0f)
			return new Price(price.moneyType, (int)Math.Ceiling(price.amount * (1f + discount)));
		return price;
	}

	// A sold building gives back a quarter of its coin price; one bought for rubies gives coins at the exchange rate.
	public int GetBuildingSellPrice()
	{
		int coins = CostGameMoney > 0 ? CostGameMoney : CostRealMoney * DataCore.RubiesToCoins;
		return coins / 4;
	}

	// Price of the next extra slot: the list entry for the slots already bought, else the last entry, else the build price.
	public Price GetAdditionalSlotPrice(int additionalBuildings)
	{
		if (AdditionalSlotPrices.Count == 0) return new Price(MoneyType.RUBIES, Math.Max(1, CostRealMoney));
		int i = Math.Min(Math.Max(additionalBuildings, 0), AdditionalSlotPrices.Count - 1);
		return new Price(MoneyType.RUBIES, AdditionalSlotPrices[i]);
	}

	// Rubies to finish a wait: one ruby per started ten minutes of the time left.
	internal static int SecondsToRubies(float seconds) { return seconds <= 0f ? 0 : (int)Math.Ceiling(seconds / 600f); }
	public int BuildAccelerationRealMoneyCost(float secondsLeft) { return SecondsToRubies(secondsLeft); }
	public int UpgradeAccelerationRealMoneyCost(float secondsLeft) { return SecondsToRubies(secondsLeft); }
	public int BusinessAccelerationRealMoneyCost(float secondsLeft) { return SecondsToRubies(secondsLeft); }
	public int CalcResearchHiddenBuildingCost(float secondsLeft) { return SecondsToRubies(secondsLeft); }

	// Reads a duration: plain seconds ("90") or "d:hh:mm:ss" / "hh:mm:ss" / "mm:ss".
	public static int ParseSecondsFromDate(string text)
	{
		if (string.IsNullOrEmpty(text)) return 0;
		string[] parts = text.Trim().Split(':');
		int seconds = 0;
		int[] scale = { 1, 60, 3600, 86400 };
		for (int i = 0; i < parts.Length && i < scale.Length; i++)
			seconds += (int)float.Parse(parts[parts.Length - 1 - i], CultureInfo.InvariantCulture) * scale[i];
		return seconds;
	}

	internal static string Str(Hashtable d, string key, string def) { return d.ContainsKey(key) && d[key] != null ? d[key].ToString() : def; }

	internal static int Int(Hashtable d, string key, int def)
	{
		string s = Str(d, key, null);
		return string.IsNullOrEmpty(s) ? def : (int)float.Parse(s.Replace("\u00a0", "").Replace(" ", ""), CultureInfo.InvariantCulture);
	}

	internal static float Float(Hashtable d, string key, float def)
	{
		string s = Str(d, key, null);
		return string.IsNullOrEmpty(s) ? def : float.Parse(s, CultureInfo.InvariantCulture);
	}

	internal static bool Bool(Hashtable d, string key, bool def)
	{
		if (!d.ContainsKey(key) || d[key] == null) return def;
		if (d[key] is bool) return (bool)d[key];
		string s = d[key].ToString().Trim().ToLower();
		return s == "1" || s == "true" || s == "yes";
	}

	internal static List<string> StrList(Hashtable d, string key)
	{
		List<string> list = new List<string>();
		ArrayList a = d.ContainsKey(key) ? d[key] as ArrayList : null;
		if (a != null)
			foreach (object o in a) list.Add(o + "");
		return list;
	}

	internal static List<int> IntList(Hashtable d, string key, int factor)
	{
		List<int> list = new List<int>();
		foreach (string s in StrList(d, key)) list.Add((int)float.Parse(s, CultureInfo.InvariantCulture) * factor);
		return list;
	}
}
