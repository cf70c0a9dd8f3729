// Quest config record: one entry of the "Quests" table of the Config plist, also stored with generated mini quests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// Quests reach this type by two paths: ParseQuests builds them from config, and the IInfoStorage
/// constructor or Load rebuilds them from a save. Both paths end in FixReward, so the reward item
/// and the earn fields always agree.
/// </summary>
public class QuestData : IQuestData, IInfo
{
	/// <summary>
	/// Store writes the int value of this enum under "type", and Restore casts it straight back.
	/// Renumbering or reordering the members changes what already saved quests mean.
	/// </summary>
	public enum eQuestType
	{
		QUEST = 0,
		STORY_QUEST = 1,
		HOLIDAY_QUEST = 2,
		UFO_QUEST = 3,
		SECRET_LAB_QUEST = 4,
		MINI_QUEST = 5
	}

	public string name { get; set; }
	public string image { get; set; }
	public string characterImage { get; set; }
	public string dialogStart { get; set; }
	public string dialogEnd { get; set; }
	public DateTime dateStart { get; set; }
	public DateTime dateEnd { get; set; }
	public string root { get; set; }
	public string alternateRoot { get; set; }
	public int level { get; set; }
	public int levelEnd { get; set; }
	public int earnGameMoney { get; set; }
	public int earnRealMoney { get; set; }
	public int holidayMoney { get; set; }
	public RewardItem reward { get; set; }
	public int earnExp { get; set; }
	public int timer { get; set; }
	public bool isHoliday { get; set; }
	public bool isStoryQuest { get; set; }
	public bool isUFOQuest { get; set; }
	public bool isSecretLabQuest { get; set; }
	public eQuestType questType { get; set; }
	public List<string> tasks { get; set; }
	public float productsCountFactor { get; set; }
	public string[] connected { get; set; }

	/// <summary>
	/// These defaults make an unconfigured quest open-ended: any level up to int.MaxValue and any
	/// date between MinValue and MaxValue. The collections start empty, not null, so Store and
	/// Clone can read Count and Length without checks.
	/// </summary>
	public QuestData()
	{
		root = string.Empty;
		alternateRoot = string.Empty;
		levelEnd = int.MaxValue;
		dateStart = DateTime.MinValue;
		dateEnd = DateTime.MaxValue;
		tasks = new List<string>();
		productsCountFactor = 1f;
		connected = new string[0];
	}

	/// <summary>
	/// A null storage gives a quest with the constructor defaults. Otherwise Restore overwrites
	/// every field, including the defaults set by this().
	/// </summary>
	public QuestData(IInfoStorage storage) : this()
	{
		if (storage != null)
			Restore(storage);
	}

	public QuestData Clone()
	{
		// MemberwiseClone shares references. The tasks list and the connected array get their own
		// copies so that editing the copy leaves the source alone. The reward object stays shared
		// between the two quests.
		QuestData copy = (QuestData)MemberwiseClone();
		copy.tasks = new List<string>(tasks);
		copy.connected = (string[])connected.Clone();
		return copy;
	}

	/// <summary>
	/// Both localisation keys are built from the quest name. For a quest named "farm" they are
	/// "quest_farm_name" and "quest_farm_description".
	/// </summary>
	public string localizedName { get { return Localize.Text("quest_" + name + "_name"); } }
	public string localizedDescription { get { return Localize.Text("quest_" + name + "_description"); } }

	// Every quest has a reward item: a configured one keeps the earn field of its currency in step, otherwise it is made
	// from the first money the quest earns (coins, then rubies, then holiday money).
	public void FixReward()
	{
		if (reward == null || reward.type == QItemType.None)
		{
			// Coins win whenever coins are earned, and also when no money at all is earned. For
			// example, 0 coins, 5 rubies and 3 holiday money give a Rubies reward of 5. All zeros
			// give a Coins reward of 0.
			if (earnGameMoney > 0 || (earnRealMoney <= 0 && holidayMoney <= 0))
				reward = new RewardItem(QItemType.Coins, earnGameMoney);
			else if (earnRealMoney > 0)
				reward = new RewardItem(QItemType.Rubies, earnRealMoney);
			else
				reward = new RewardItem(QItemType.HolidayMoney, holidayMoney);
			// This return keeps a freshly built reward from running through the switch below. That
			// switch would only write the same count back.
			return;
		}
		// A configured money reward wins over the earn field of its currency. For example, a
		// Rubies reward of 20 with EarnRealMoney 5 sets earnRealMoney to 20. Other reward types
		// leave all three money fields as they are.
		switch (reward.type)
		{
			case QItemType.Coins: earnGameMoney = reward.count; break;
			case QItemType.Rubies: earnRealMoney = reward.count; break;
			case QItemType.HolidayMoney: holidayMoney = reward.count; break;
		}
	}

	/// <summary>
	/// The result is keyed by quest name. A null plist, or one without "Quests", gives an empty
	/// dictionary. Each value under "Quests" must be a Hashtable, or the cast below throws.
	/// </summary>
	public static Dictionary<string, QuestData> ParseQuests(Hashtable plist)
	{
		Dictionary<string, QuestData> quests = new Dictionary<string, QuestData>();
		if (plist == null || !plist.Contains("Quests"))
			return quests;

		// The A/B value is read once per parse. It is compared without regard to case, so "B" also
		// counts.
		bool priceB = ABTester.GetValue("price").ToLower().Equals("b");
		foreach (DictionaryEntry kvpair in (Hashtable)plist["Quests"])
		{
			Hashtable d = (Hashtable)kvpair.Value;
			QuestData q = new QuestData();
			// The Hashtable key becomes both the quest name and the dictionary key. Hashtable keys
			// are unique, so the Add below never meets a duplicate.
			q.name = (string)kvpair.Key;
			q.image = Image(d, "Image");
			q.characterImage = Image(d, "CharacterImage");
			q.dialogStart = BuildingData.Str(d, "DialogStart", string.Empty);
			q.dialogEnd = BuildingData.Str(d, "DialogEnd", string.Empty);
			q.root = BuildingData.Str(d, "Root", string.Empty);
			q.alternateRoot = BuildingData.Str(d, "AlternateRoot", string.Empty);
			q.level = BuildingData.Int(d, "Level", 1);
			q.levelEnd = BuildingData.Int(d, "LevelEnd", int.MaxValue);
			// Under price variant "b", coin rewards are ten times the config value, so
			// EarnGameMoney 50 becomes 500. Rubies and holiday money are not scaled.
			q.earnGameMoney = BuildingData.Int(d, "EarnGameMoney", 0) * (priceB ? 10 : 1);
			q.earnRealMoney = BuildingData.Int(d, "EarnRealMoney", 0);
			q.holidayMoney = BuildingData.Int(d, "HolidayMoney", 0);
			q.earnExp = BuildingData.Int(d, "EarnExp", 0);
			// The timer is read as a string and turned into seconds by
			// BuildingData.ParseSecondsFromDate. A missing Timer key reads as "0".
			q.timer = BuildingData.ParseSecondsFromDate(BuildingData.Str(d, "Timer", "0"));
			q.dateStart = Date(d, "DateStart", DateTime.MinValue);
			q.dateEnd = Date(d, "DateEnd", DateTime.MaxValue);
			// An unknown or missing type name falls back to QUEST. Names are matched without
			// regard to case through StringUtils.
			q.questType = StringConverter.TryToEnum<eQuestType>(BuildingData.Str(d, "Type", "QUEST"), eQuestType.QUEST);
			// An explicit flag in the config wins. Without one, the flag follows the type, so Type
			// STORY_QUEST with no IsStoryQuest key gives isStoryQuest true.
			q.isStoryQuest = BuildingData.Bool(d, "IsStoryQuest", q.questType == eQuestType.STORY_QUEST);
			q.isHoliday = BuildingData.Bool(d, "IsHoliday", q.questType == eQuestType.HOLIDAY_QUEST);
			q.isUFOQuest = BuildingData.Bool(d, "IsUFOQuest", q.questType == eQuestType.UFO_QUEST);
			q.isSecretLabQuest = BuildingData.Bool(d, "IsSecretLabQuest", q.questType == eQuestType.SECRET_LAB_QUEST);
			q.productsCountFactor = BuildingData.Float(d, "ProductsCountFactor", 1f);
			q.tasks = BuildingData.StrList(d, "Tasks");
			q.connected = BuildingData.StrList(d, "Connected").ToArray();
			// A reward item is given as "RewardType" (a QItemType), "RewardName" and "RewardCount".
			if (d.ContainsKey("RewardType"))
				q.reward = new RewardItem(BuildingData.Str(d, "RewardType", null), BuildingData.Str(d, "RewardName", null), BuildingData.Int(d, "RewardCount", 1));
			// FixReward runs after the reward has been read, so a configured reward can overwrite
			// the matching earn field.
			q.FixReward();
			quests.Add(q.name, q);
		}
		return quests;
	}

	static string Image(Hashtable d, string key)
	{
		string s = BuildingData.Str(d, key, string.Empty);
		// Only .png and .jpg names are reduced, and the reduction also drops any directory:
		// "icons/quest.png" becomes "quest". Any other string is returned unchanged, path
		// included.
		return s.EndsWith(".png") || s.EndsWith(".jpg") ? Path.GetFileNameWithoutExtension(s) : s;
	}

	static DateTime Date(Hashtable d, string key, DateTime def)
	{
		if (!d.ContainsKey(key) || d[key] == null) return def;
		// A DateTime taken straight from the plist is relabelled as UTC without shifting its clock
		// value. Text is parsed with the invariant culture and assumed to be UTC. Missing, null,
		// empty or unparsable values all give def.
		if (d[key] is DateTime) return DateTime.SpecifyKind((DateTime)d[key], DateTimeKind.Utc);
		DateTime result;
		string s = d[key].ToString();
		if (s.Length == 0) return def;
		return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result) ? result : def;
	}

	public void Store(IInfoStorage storage)
	{
		// The keys here must match the ones Restore reads. SetNotDefaultValue is used for the
		// plain fields, while the task and connection entries are always written with SetValue.
		storage.SetNotDefaultValue("name", name);
		storage.SetNotDefaultValue("image", image);
		storage.SetNotDefaultValue("cImage", characterImage);
		storage.SetNotDefaultValue("dStart", dialogStart);
		storage.SetNotDefaultValue("dEnd", dialogEnd);
		storage.SetNotDefaultValue("dateStart", dateStart);
		storage.SetNotDefaultValue("dateEnd", dateEnd);
		storage.SetNotDefaultValue("root", root);
		storage.SetNotDefaultValue("altRoot", alternateRoot);
		storage.SetNotDefaultValue("level", level);
		storage.SetNotDefaultValue("levelEnd", levelEnd);
		storage.SetNotDefaultValue("gMoney", earnGameMoney);
		storage.SetNotDefaultValue("rMoney", earnRealMoney);
		storage.SetNotDefaultValue("hMoney", holidayMoney);
		storage.SetNotDefaultValue("exp", earnExp);
		storage.SetNotDefaultValue("timer", timer);
		storage.SetNotDefaultValue("holiday", isHoliday);
		storage.SetNotDefaultValue("story", isStoryQuest);
		storage.SetNotDefaultValue("ufo", isUFOQuest);
		storage.SetNotDefaultValue("lab", isSecretLabQuest);
		storage.SetNotDefaultValue("type", (int)questType);
		storage.SetNotDefaultValue("pFactor", productsCountFactor);
		// Each list is saved as a count followed by numbered keys, such as "tCount" = 2, then "t0"
		// and "t1". Restore rebuilds the list from exactly this scheme.
		storage.SetNotDefaultValue("tCount", tasks.Count);
		for (int i = 0; i < tasks.Count; i++)
			storage.SetValue("t" + i, tasks[i]);
		storage.SetNotDefaultValue("cCount", connected.Length);
		for (int i = 0; i < connected.Length; i++)
			storage.SetValue("c" + i, connected[i]);
		// A reward is written to a "reward" child only when there is one. Without it, Restore
		// leaves reward null and FixReward builds one again from the money fields.
		if (reward != null)
			reward.Store(storage.CreateChild("reward"));
	}

	public void Restore(IInfoStorage storage)
	{
		name = storage.GetString("name");
		image = storage.GetString("image");
		characterImage = storage.GetString("cImage");
		dialogStart = storage.GetString("dStart");
		dialogEnd = storage.GetString("dEnd");
		dateStart = storage.GetDateTime("dateStart", DateTime.MinValue);
		dateEnd = storage.GetDateTime("dateEnd", DateTime.MaxValue);
		root = storage.GetString("root", string.Empty);
		alternateRoot = storage.GetString("altRoot", string.Empty);
		level = storage.GetInt32("level");
		levelEnd = storage.GetInt32("levelEnd");
		earnGameMoney = storage.GetInt32("gMoney");
		earnRealMoney = storage.GetInt32("rMoney");
		holidayMoney = storage.GetInt32("hMoney");
		earnExp = storage.GetInt32("exp");
		timer = storage.GetInt32("timer");
		isHoliday = storage.GetBoolean("holiday");
		isStoryQuest = storage.GetBoolean("story");
		isUFOQuest = storage.GetBoolean("ufo");
		isSecretLabQuest = storage.GetBoolean("lab");
		questType = (eQuestType)storage.GetInt32("type");
		// The default here is 0, while the constructor's default is 1.
		productsCountFactor = storage.GetFloat("pFactor", 0f);
		int count = storage.GetInt32("tCount");
		tasks = new List<string>(count);
		for (int i = 0; i < count; i++)
			tasks.Add(storage.GetString("t" + i));
		count = storage.GetInt32("cCount");
		connected = new string[count];
		for (int i = 0; i < count; i++)
			connected[i] = storage.GetString("c" + i);
		IInfoStorage rewardStorage = storage.GetChild("reward", true);
		// The reward is cleared before the child is read, so a save with no reward child keeps no
		// reward from earlier state.
		reward = null;
		if (rewardStorage != null)
		{
			reward = new RewardItem();
			reward.Restore(rewardStorage);
		}
		// The same reconciliation as after parsing: it keeps the reward item and the earn fields
		// in step.
		FixReward();
	}

	/// <summary>
	/// Load and Save both go through Restore and Store, so a key added there reaches the state
	/// saves as well.
	/// </summary>
	public void Load(IStateLoadContext ctx) { this.Restore(ctx.reader); }

	public void Save(BinaryWriter writer) { this.Store(writer); }

	public override string ToString() { return name; }
}
