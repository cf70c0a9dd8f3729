// Mini quest config record: one entry of the "MiniQuests" table of the Config plist (texts and pictures for generated quests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// One mini quest read from the "MiniQuests" table of a plist. ParseMiniQuests turns each entry
/// into a record keyed by its name. Missing fields get open defaults: level 1 up to int.MaxValue
/// and dates from MinValue to MaxValue. An entry whose type cannot be read is skipped with a
/// warning. The localized texts are looked up by keys built from the name.
/// </summary>
public class MiniQuestData
{
	public string name { get; private set; }
	public string image { get; private set; }
	public string characterImage { get; private set; }
	/// <summary>
	/// The only image that stays settable after parsing.
	/// </summary>
	public string taskImage { get; set; }
	public TaskData.eTaskType type { get; private set; }
	public int holidayMoney { get; private set; }
	public int level { get; private set; }
	public int levelEnd { get; private set; }
	public DateTime dateStart { get; private set; }
	public DateTime dateEnd { get; private set; }
	public List<string> additionalIds { get; private set; }
	// The map building the next quest made from this entry points at (set when a saved mini quest is restored).
	public string TargetTileId { get; set; }

	public static Dictionary<string, MiniQuestData> ParseMiniQuests(Hashtable plist)
	{
		Dictionary<string, MiniQuestData> items = new Dictionary<string, MiniQuestData>();
		// A missing plist or table gives an empty dictionary and not an error.
		if (plist == null || !plist.Contains("MiniQuests"))
			return items;
		foreach (DictionaryEntry kvpair in (Hashtable)plist["MiniQuests"])
		{
			// Each entry's value must be a Hashtable of fields, and its key a string.
			Hashtable d = (Hashtable)kvpair.Value;
			MiniQuestData q = new MiniQuestData();
			q.name = (string)kvpair.Key;
			q.image = Image(d, "Image");
			q.characterImage = Image(d, "CharacterImage");
			q.taskImage = Image(d, "TaskImage");
			// "Type" is a task type name, with or without the "miniQuest" prefix; an unknown type drops the entry.
			string typeName = BuildingData.Str(d, "Type", string.Empty);
			// "ReachAndSellProduct" and "miniQuestReachAndSellProduct" both become
			// "miniQuestReachAndSellProduct".
			if (!typeName.StartsWith("miniQuest")) typeName = "miniQuest" + typeName;
			TaskData.eTaskType type;
			// Task types declared before miniQuestReachAndSellProduct are rejected as well as
			// names that do not parse.
			if (!Enum.TryParse(typeName, out type) || type < TaskData.eTaskType.miniQuestReachAndSellProduct)
			{
				ALNOMEX.Log.Warning("MiniQuest " + q.name + " has unknown type " + typeName);
				continue;
			}
			q.type = type;
			q.holidayMoney = BuildingData.Int(d, "HolidayMoney", 0);
			q.level = BuildingData.Int(d, "Level", 1);
			q.levelEnd = BuildingData.Int(d, "LevelEnd", int.MaxValue);
			// Missing dates leave the range open on that side.
			q.dateStart = Date(d, "DateStart", DateTime.MinValue);
			q.dateEnd = Date(d, "DateEnd", DateTime.MaxValue);
			q.additionalIds = BuildingData.StrList(d, "AdditionalIds");
			items.Add(q.name, q);
		}
		return items;
	}

	static string Image(Hashtable d, string key)
	{
		string s = BuildingData.Str(d, key, string.Empty);
		// Only .png and .jpg names lose their folder and extension, so "ui/hero.png" becomes
		// "hero". Any other value is kept as written.
		return s.EndsWith(".png") || s.EndsWith(".jpg") ? Path.GetFileNameWithoutExtension(s) : s;
	}

	static DateTime Date(Hashtable d, string key, DateTime def)
	{
		if (!d.ContainsKey(key) || d[key] == null) return def;
		// A DateTime already in the plist is relabelled as UTC without being shifted. Text is
		// parsed as UTC, and text that cannot be parsed gives the default.
		if (d[key] is DateTime) return DateTime.SpecifyKind((DateTime)d[key], DateTimeKind.Utc);
		DateTime result;
		return DateTime.TryParse(d[key].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result) ? result : def;
	}

	/// <summary>
	/// With the name "fair", the key is "miniquest_fair_name".
	/// </summary>
	public string localizedName { get { return Localize.Text("miniquest_" + name + "_name"); } }
	public string localizedDescription { get { return Localize.Text("miniquest_" + name + "_description"); } }
	public string localizedTaskDescription { get { return Localize.Text("miniquest_" + name + "_task"); } }

	public override string ToString() { return name + " (" + type + ")"; }
}
