/*
 * Holds the gem tables: per-class and per-type weights and costs, plus value ranges for each class
 * and property pair, all read once from a binary asset in the static constructor. GetRandomClass
 * and GetRandomProperty pick entries by weighted roulette over those weights. GetData returns the
 * PropertyValues record for a pair, and that record reads its weights and cost back from the same
 * static dictionaries. Since loading runs in the static constructor, the first access to any
 * static member fills the tables, and they are never reloaded. Debug-menu entry points at the end
 * create, clear or toggle gems through DataCore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


public class GemsData
{
	public const int Version = 2;
	/// <summary>
	/// Describes how one property type's number is read. maximum defaults to float.MaxValue, which
	/// means the property has no cap unless the PropValues table sets one.
	/// </summary>
	public class PropValue
	{
		public PropSemantics semantic;
		public float maximum = float.MaxValue;

		public float defaultValue
		{
			// A Multiplier is neutral at 1, so its default is 1; every other semantic is neutral
			// at 0.
			get { return semantic == PropSemantics.Multiplier ? 1 : 0; }
		}
	}
	/// <summary>
	/// Compares enum keys by value with == and hashes them with the enum's own hash. The
	/// dictionaries in this class are built with these comparers.
	/// </summary>
	public class GemClassComparer : IEqualityComparer<GemClass>
	{
		public bool Equals(GemClass x, GemClass y)
		{
			return x == y;
		}

		public int GetHashCode(GemClass obj)
		{
			return obj.GetHashCode();
		}

	}
	public class PropertyTypeComparer : IEqualityComparer<PropertyType>
	{
		public bool Equals(PropertyType x, PropertyType y)
		{
			return x == y;
		}

		public int GetHashCode(PropertyType obj)
		{
			return obj.GetHashCode();
		}
	}
	public class GemSpawnEventsComparer : IEqualityComparer<GemSpawnEvents>
	{
		public bool Equals(GemSpawnEvents x, GemSpawnEvents y)
		{
			return x == y;
		}

		public int GetHashCode(GemSpawnEvents obj)
		{
			return obj.GetHashCode();
		}
	}

	/// <summary>
	/// Keyed by class, then by type. A class gets an inner dictionary only if at least one of its
	/// types was flagged present in the asset, so some classes may have no entry at all.
	/// </summary>
	private static Dictionary<GemClass, Dictionary<PropertyType, PropertyValues>> PropertyDatas;
	public static Dictionary<GemClass, float> ClassWeight;
	public static Dictionary<GemClass, float> ClassCost;
	public static Dictionary<PropertyType, float> TypeWeight;
	public static Dictionary<PropertyType, float> TypeCost;

	public readonly static Dictionary<PropertyType, PropValue> PropValues = new Dictionary<PropertyType, PropValue>(propertyTypeComparer)
	{
		{ PropertyType.IncreaseRent,					new PropValue() { semantic = PropSemantics.Multiplier } },
		{ PropertyType.DecreaseRentCollectionTime,	new PropValue() { semantic = PropSemantics.Multiplier } },
		{ PropertyType.DecreaseHappinessLosing,		new PropValue() { maximum = 1, semantic = PropSemantics.Percent } },
		{ PropertyType.AllwaysGiveTool,				new PropValue() { maximum = 1 } },
		{ PropertyType.IncreaseEcologyBonus,			new PropValue() { semantic = PropSemantics.Percent } },
		{ PropertyType.IncreaseHappinessBonus,		new PropValue() { semantic = PropSemantics.Percent } },
		{ PropertyType.DecreaseHappinessCollectionTime,new PropValue() { semantic = PropSemantics.Multiplier } },
		{ PropertyType.IncreaseHappyRadius,			new PropValue() { semantic = PropSemantics.Count } },
		{ PropertyType.MomentalRentInRadius,			new PropValue() { maximum = 1, semantic = PropSemantics.Percent } },
		{ PropertyType.GiveMaxHappiness,				new PropValue() { maximum = 1 } },
		{ PropertyType.DecreaseProductionTime,		new PropValue() { semantic = PropSemantics.Multiplier } },
		{ PropertyType.DecreaseProductionCost,		new PropValue() { maximum = 1, semantic = PropSemantics.Percent } },
		{ PropertyType.AdditionalProduct,				new PropValue() { semantic = PropSemantics.Count } },
		{ PropertyType.MomentalProduction,			new PropValue() { maximum = 0.66f, semantic = PropSemantics.Percent } },
		{ PropertyType.Protection,					new PropValue() { maximum = 1f } }
	};

	/// <summary>
	/// Set at the end of the static constructor even when the asset is missing, so it shows that
	/// loading ran, not that the data was found.
	/// </summary>
	public static bool loaded = false;

	private const string ASSET_NAME = "GemsData";

	/// <summary>
	/// These fix the size of the class-by-type record grid read from the asset: 8 × 15 = 120
	/// presence flags.
	/// </summary>
	public const int GEMS_CLASSES_COUNT = 8;
	public const int GEMS_TYPES_COUNT = 15;

	public enum GemClass
	{
		/// <summary>
		/// The numeric values are the read order in the asset: the i-th class weight and cost are
		/// stored under (GemClass)i.
		/// </summary>
		timed_3 = 0,
		timed_2 = 1,
		timed_1 = 2,
		timed_unic = 3,
		immortal_3 = 4,
		immortal_2 = 5,
		immortal_1 = 6,
		immortal_unic = 7
	}

	public enum PropSemantics
	{
		Empty,
		Percent,
		Multiplier,
		Count
	}

	public enum PropertyType
	{
		IncreaseRent,
		DecreaseRentCollectionTime,
		DecreaseHappinessLosing,
		AllwaysGiveTool,
		IncreaseEcologyBonus,
		IncreaseHappinessBonus,
		DecreaseHappinessCollectionTime,
		IncreaseHappyRadius,
		MomentalRentInRadius,
		GiveMaxHappiness,
		DecreaseProductionTime,
		DecreaseProductionCost,
		AdditionalProduct,
		MomentalProduction,
		Protection,
		/// <summary>
		/// None is -1, so the asset-reading loops, which start at index 0, never produce it.
		/// </summary>
		None = -1
	}

	public enum GemSpawnEvents
	{
		CollectFlower,
		CollectHappy,
		CollectProduction,
		CollectRent,
		UFOOpenBay,
		SecretLabCompleteRoom
	}

	public static readonly GemClassComparer gemClassComparer = new GemClassComparer();
	public static readonly PropertyTypeComparer propertyTypeComparer = new PropertyTypeComparer();
	public static readonly GemSpawnEventsComparer gemSpawnEventsComparer = new GemSpawnEventsComparer();

	/// <summary>
	/// The chance falls as level rises. At level 2 it is 0.1 / 2^0.8 ≈ 0.1 / 1.741 ≈ 0.057. At
	/// level 10 it is 0.1 / 6.31 ≈ 0.016. Levels below 2 never spawn.
	/// </summary>
	public static bool NextSpawnEvent(int userLevel)
	{
		if (userLevel < 2) {
			return false;
		}

		float p = 0.1f / Mathf.Pow(userLevel, 0.8f);
		return (UnityEngine.Random.value < p);
	}

	/// <summary>
	/// Calling this static method runs the static constructor first if it has not run yet, and that
	/// is where the data is loaded.
	/// </summary>
	public static void LoadData()
	{
	}

	public static PropertyValues GetData(GemClass gemClass, PropertyType type)
	{
		// Both keys are checked because a class may have no inner dictionary at all.
		if (PropertyDatas.ContainsKey(gemClass) && PropertyDatas[gemClass].ContainsKey(type)) {
			return PropertyDatas[gemClass][type];
		} else {
			ALNOMEX.Log.Error("[GemsData] No data for \"{0}\" class of \"{1}\" property!", gemClass.ToString(), type.ToString());
			return null;
		}
	}

	/// <summary>
	/// The asset layout, read in order, is: an Int32 class count, then that many class weights,
	/// then that many class costs; an Int32 type count, then that many type weights and type costs;
	/// then the fixed 8×15 grid. In the grid, each cell is a Boolean and, when it is true, two
	/// Int32 lifetimes, two Single values and a length-prefixed string. If the asset does not load,
	/// every dictionary stays empty.
	/// </summary>
	static GemsData()
	{
		PropertyDatas = new Dictionary<GemClass, Dictionary<PropertyType, PropertyValues>>(gemClassComparer);
		ClassWeight = new Dictionary<GemClass, float>(GEMS_CLASSES_COUNT, gemClassComparer);
		ClassCost = new Dictionary<GemClass, float>(GEMS_CLASSES_COUNT, gemClassComparer);
		TypeWeight = new Dictionary<PropertyType, float>(GEMS_TYPES_COUNT, propertyTypeComparer);
		TypeCost = new Dictionary<PropertyType, float>(GEMS_TYPES_COUNT, propertyTypeComparer);
		TextAsset binaryData = CGResourceLoader.Load(ASSET_NAME) as TextAsset;
		if (binaryData != null) {
			using (BinaryReader stream = new BinaryReader(new MemoryStream(binaryData.bytes))) {
				int classesCount = stream.ReadInt32();
				for (int i = 0; i < classesCount; i++) {
					ClassWeight[(GemClass)i] = stream.ReadSingle();
				}
				for (int i = 0; i < classesCount; i++) {
					ClassCost[(GemClass)i] = stream.ReadSingle();
				}
				int typesCount = stream.ReadInt32();
				for (int i = 0; i < typesCount; i++) {
					TypeWeight[(PropertyType)i] = stream.ReadSingle();
				}
				for (int i = 0; i < typesCount; i++) {
					TypeCost[(PropertyType)i] = stream.ReadSingle();
				}
				for (int c = 0; c < GEMS_CLASSES_COUNT; c++) {
					for (int p = 0; p < GEMS_TYPES_COUNT; p++) {
						if (stream.ReadBoolean()) {
							if (!PropertyDatas.ContainsKey((GemClass)c)) {
								PropertyDatas.Add((GemClass)c, new Dictionary<PropertyType, PropertyValues>(propertyTypeComparer));
							}
							// C# evaluates arguments left to right, so the reads happen in the
							// order the asset stores them: min life, max life, min value, max
							// value, image.
							PropertyDatas[(GemClass)c][(PropertyType)p] = new PropertyValues((GemClass)c, (PropertyType)p, stream.ReadInt32(), stream.ReadInt32(), stream.ReadSingle(), stream.ReadSingle(), stream.ReadString ());
						}
					}
				}
			}
		}
		loaded = true;
	}

	/// <summary>
	/// Each weight is raised to the power quality before the roulette. With weights 4 and 1,
	/// quality 1 gives 80%/20%, quality 0.5 gives 2 and 1, or 67%/33%, and quality 0 makes every
	/// class equally likely. A quality below 0.5 also drops timed_3, and one below 0.25 drops
	/// timed_2.
	/// </summary>
	public static GemClass GetRandomClass(float quality = 1f)
	{
		GemClass gClass = GemClass.timed_3;
		float sum = 0;
		foreach (KeyValuePair <GemClass, float> item in ClassWeight) {
			if ((quality < 0.5f && item.Key == GemClass.timed_3) || (quality < 0.25f && item.Key == GemClass.timed_2)) {
				continue;
			}
			sum += (float)Math.Pow(item.Value, quality);
		}
		// Both loops must skip exactly the same classes and use the same powered weights, or the
		// roll would not line up with the totals. If no class brings the roll to zero, for example
		// when ClassWeight is empty, timed_3 is returned.
		sum = UnityEngine.Random.Range(0, sum);
		foreach (KeyValuePair <GemClass, float> item in ClassWeight) {
			if ((quality < 0.5f && item.Key == GemClass.timed_3) || (quality < 0.25f && item.Key == GemClass.timed_2)) {
				continue;
			}
			sum -= (float)Math.Pow(item.Value, quality);
			if (sum <= 0.0f) {
				gClass = item.Key;
				break;
			}
		}
		return gClass;
	}

	/// <summary>
	/// gemClass must have an entry in PropertyDatas, since it is indexed directly. Only types that
	/// have data for this class take part. When breakdown is disabled, Protection and
	/// AllwaysGiveTool are left out too. If nothing is chosen, IncreaseEcologyBonus is returned.
	/// </summary>
	public static PropertyType GetRandomProperty (GemClass gemClass)
	{
		PropertyType pType = PropertyType.IncreaseEcologyBonus;
		float sum = 0;
		foreach (KeyValuePair <PropertyType, float> item in TypeWeight) {
			if (!UserProfile.BreakdownEnabled) {
				if (item.Key == PropertyType.Protection || item.Key == PropertyType.AllwaysGiveTool) {
					continue;
				}
			}
			if (PropertyDatas[gemClass].ContainsKey(item.Key)) {
				sum += item.Value;
			}
		}
		// Example: with eligible weights 3 and 1 and a roll of 2.5, the first step gives 2.5 - 3 =
		// -0.5, so the first type is chosen. A roll of 3.5 gives 0.5 after the first step and -0.5
		// after the second, so the second type is chosen.
		sum = UnityEngine.Random.Range(0, sum);
		foreach (KeyValuePair <PropertyType, float> item in TypeWeight) {
			if (!UserProfile.BreakdownEnabled) {
				if (item.Key == PropertyType.Protection || item.Key == PropertyType.AllwaysGiveTool) {
					continue;
				}
			}
			if (PropertyDatas[gemClass].ContainsKey(item.Key)) {
				sum -= item.Value;
				if (sum <= 0.0f) {
					pType = item.Key;
					break;
				}
			}
		}
		return pType;
	}

	private static void AddRandomGemStone(PropertyType propType, GemClass gemClass)
	{
		// The new stone gets only the one requested property. It reaches storage only when
		// generation returns a stone.
		GemStone gemStone = GemStone.GenerateGemStone(gemClass, new List<PropertyType> { propType });
		if (gemStone != null) {
			DataCore.Instance.AddGemStoneToStorage(gemStone);
		}
	}

	/// <summary>
	/// When selected names a class, a stone of that class is added first. The return value is
	/// always the names of every class that has data for propType. GetData logs an error for each
	/// class without data while this list is built.
	/// </summary>
	private static string[] AddGemStone(PropertyType propType, string selected)
	{
		if (!String.IsNullOrEmpty(selected)) {
			AddRandomGemStone(propType, StringUtils.ParseEnum<GemClass>(selected));
		}
		List<GemClass> allClass = new List<GemClass>();
		foreach (GemClass val in Enum.GetValues(typeof(GemClass))) {
			allClass.Add(val);
		}
		return allClass.Where(val => GetData(val, propType) != null).Select(val => val.ToString()).ToArray();
	}

	/// <summary>
	/// The fifteen wrappers below each bind one PropertyType to AddGemStone, one for every type
	/// from IncreaseRent to Protection.
	/// </summary>
	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] IncreaseRent(string selected) { return AddGemStone(PropertyType.IncreaseRent, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] DecreaseRentCollectionTime(string selected) { return AddGemStone(PropertyType.DecreaseRentCollectionTime, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] DecreaseHappinessLosing(string selected) { return AddGemStone(PropertyType.DecreaseHappinessLosing, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] AllwaysGiveTool(string selected) { return AddGemStone(PropertyType.AllwaysGiveTool, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] IncreaseEcologyBonus(string selected) { return AddGemStone(PropertyType.IncreaseEcologyBonus, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] IncreaseHappinessBonus(string selected) { return AddGemStone(PropertyType.IncreaseHappinessBonus, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] DecreaseHappinessCollectionTime(string selected) { return AddGemStone(PropertyType.DecreaseHappinessCollectionTime, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] IncreaseHappyRadius(string selected) { return AddGemStone(PropertyType.IncreaseHappyRadius, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] MomentalRentInRadius(string selected) { return AddGemStone(PropertyType.MomentalRentInRadius, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] GiveMaxHappiness(string selected) { return AddGemStone(PropertyType.GiveMaxHappiness, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] DecreaseProductionTime(string selected) { return AddGemStone(PropertyType.DecreaseProductionTime, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] DecreaseProductionCost(string selected) { return AddGemStone(PropertyType.DecreaseProductionCost, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] AdditionalProduct(string selected) { return AddGemStone(PropertyType.AdditionalProduct, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] MomentalProduction(string selected) { return AddGemStone(PropertyType.MomentalProduction, selected); }

	[DebugMenu("Mechanics/GemStones/Add")]
	private static string[] Protection(string selected) { return AddGemStone(PropertyType.Protection, selected); }

	[DebugMenu("Mechanics/GemStones")]
	private static void ClearStorage()
	{
		DataCore.Instance.ClearGemStoneStorage();
	}

	/// <summary>
	/// Reads as on while gemsMaxLevel is 0 or less. Turning it on sets the level to 0, and turning
	/// it off sets it to Int32.MaxValue.
	/// </summary>
	[DebugMenu("Mechanics/GemStones", "gemsOFF")]
	private static bool debugMenu_gemsOFF
	{
		get { return DataCore.Instance.gemsMaxLevel <= 0; }
		set { DataCore.Instance.gemsMaxLevel = (value ? 0 : Int32.MaxValue); }
	}

	[DebugMenu("Mechanics/GemStones", "Refresh Store")]
	private static void debugMenu_ForeceRefreshGemStoreData()
	{
		DataCore.Instance.ForeceRefreshGemStoreData();
	}

	[DebugMenu("Mechanics/GemStones", "Spawn by flower")]
	private static void debugMenu_SpawnByFlower()
	{
		DataCore.Instance.SpawnGemStone(GemSpawnEvents.CollectFlower, null);
	}

	/// <summary>
	/// One loaded record for a class and type pair: a lifetime range, a value range and an image
	/// name. Its weights and base cost are looked up live in the static dictionaries.
	/// </summary>
	public class PropertyValues
	{
		public PropertyValues(GemClass gemClass, PropertyType type, int minLifeTime, int maxLifeTime, float minPropertyValue, float maxPropertyValue, string image)
		{
			this.gemClass = gemClass;
			this.type = type;
			this.minLifeTime = minLifeTime;
			this.maxLifeTime = maxLifeTime;
			this.minPropertyValue = minPropertyValue;
			this.maxPropertyValue = maxPropertyValue;
			this.image = image;
			// Classes whose enum name does not contain "timed" (the immortal_* ones) get -1 for
			// both lifetimes, whatever the asset stored.
			if (!gemClass.ToString().Contains("timed")) {
				this.maxLifeTime = this.minLifeTime = -1;
			}
		}

		public GemClass gemClass { get; private set; }

		public PropertyType type { get; private set; }

		public int minLifeTime { get; private set; }

		/// <summary>
		/// <para>Максимальное время жизни в секундах</para>
		/// <para>Меньше нуля, если грани бессмертные</para>
		/// </summary>
		public int maxLifeTime { get; private set; }

		public float minPropertyValue { get; private set; }

		public float maxPropertyValue {get;private set;}

		public string image { get; private set; }

		public float classWeight { get { return ClassWeight[gemClass]; } }

		public float typeWeight { get { return TypeWeight[type]; } }

		/// <summary>
		/// The class cost times the type cost. For example, a class cost of 2 and a type cost of
		/// 1.5 give 3.
		/// </summary>
		public float baseCost { get { return ClassCost[gemClass] * TypeCost[type]; } }
	}

	/// <summary>
	/// Groups each property type under the building category it belongs to. None, and any value not
	/// listed, falls to BuildingTypeEnum.NONE.
	/// </summary>
	public static BuildingTypeEnum AvailableBuildingType(GemsData.PropertyType gemType) {
		switch (gemType) {
		case PropertyType.IncreaseRent:
		case PropertyType.DecreaseRentCollectionTime:
		case PropertyType.DecreaseHappinessLosing:
		case PropertyType.AllwaysGiveTool:
			return BuildingTypeEnum.RESIDENCE;
		case PropertyType.DecreaseProductionTime:
		case PropertyType.DecreaseProductionCost:
		case PropertyType.AdditionalProduct:
		case PropertyType.MomentalProduction:
		case PropertyType.Protection:
			return BuildingTypeEnum.PRODUCTION;
		case PropertyType.IncreaseHappinessBonus:
		case PropertyType.DecreaseHappinessCollectionTime:
		case PropertyType.IncreaseHappyRadius:
		case PropertyType.MomentalRentInRadius:
		case PropertyType.GiveMaxHappiness:
			return BuildingTypeEnum.BUSINESS;
		case PropertyType.IncreaseEcologyBonus:
			return BuildingTypeEnum.DECOR;
		default:
			return BuildingTypeEnum.NONE;
		}
	}
}
