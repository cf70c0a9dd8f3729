/*
 * Describes a quest task and converts it between the "Tasks" plist section, generated mini quests
 * and saved state. ParseTasks builds one TaskData per plist entry, and GenerateMiniQuestTask
 * creates mini quest tasks named after their type. Load and Save go through the IInfo
 * Store/Restore pair, which writes the type as a string but still reads a numeric form. Mini quest
 * types are the enum values from 256 upward, collected lazily from the enum itself.
 */
using ALNOMEX;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class TaskData : IQuestTaskData, IInfo, IStateLoadable, IStateWritable {
	
	public string name { get; set; }
	public string image { get; set; }
	public eTaskType type { get; set; }
	public string destID { get; set; }
	public int count { get; set; }
	public int level { get; set; }
	public bool isImageBuilding { get; set; }
	public int costSkip { get; set; }

	public const int NOBRAKE_SKIP_COST_MULTIPLIER = 2;

	public void Load(IStateLoadContext ctx)
	{
		((IInfo)this).Restore(ctx.reader);
	}
	
	public void Save(System.IO.BinaryWriter writer)
	{
		((IInfo)this).Store(writer);
	}
	
	/// <summary>
	/// MemberwiseClone is a shallow copy, but every property here is a string, int, bool or the
	/// enum, so the clone shares nothing mutable.
	/// </summary>
	public TaskData Clone() { return (TaskData) MemberwiseClone(); }

	/// <summary>
	/// Mini quest values start at 256, apart from ordinary tasks; miniQuestTaskTypes relies on that
	/// boundary, and NONE at -1 falls outside it.
	/// </summary>
	public enum eTaskType
	{
		build = 0,
		upgradeBuild = 1,
		product = 2,
		reach = 3,
		sellProduct = 4,
		expandMap = 5,
		learnTech = 6,
		upgradeTech = 7,
		facebook = 8,
		twitter = 9,
		rate = 10,
		researchPlace = 11,
		buildAnyDeco = 12,
		joinToGroup = 13,
		joinToSocialGroup = 14,
		helpFriends = 15,
		holidayFromFriends = 16,
		holidayToFriends = 17,
		inviteFriend = 18,
		insertGem = 19,
		UFOProduct = 20,
		SecretLabProduct = 21,
		repairBuilding = 22,
		spinWOF = 23,		// new task "spin wheel of fortune"

		miniQuestReachAndSellProduct = 256,
		miniQuestDestroyGarbage = 257,
		miniQuestCollectFlower = 258,
		miniQuestReachMaxHappiness = 259,
		miniQuestReachAnyHappiness = 260,
		miniQuestMakeProfitFromBusiness = 261,
		miniQuestUpgradeHouse = 262,
		miniQuestClickToComplete = 263,
		miniQuestUseUnusedProduction = 264,
		miniQuestEcoBeauty = 265,
		miniQuestEcoProgress = 266,
		miniQuestEcoPerfect = 267,
		miniQuestEcoCleanup = 268,
		miniQuestEcoDisaster = 269,
		miniQuestWatchVideoAD = 270,
		NONE = -1
	}
	
	/// <summary>
	/// Returns an empty dictionary when the plist has no "Tasks" section; names come from Hashtable
	/// keys, so Add never meets a duplicate.
	/// </summary>
	public static Dictionary<string, TaskData> ParseTasks(Hashtable plist)
	{
		Dictionary<string, TaskData> tasks = new Dictionary<string, TaskData>();
		
		if (!plist.Contains("Tasks"))
			return tasks;
		
		Hashtable newPlist = (Hashtable)plist["Tasks"];
		foreach (DictionaryEntry kvpair in newPlist)
		{
			TaskData item = new TaskData();
			item.name = (string)kvpair.Key;
			
			Hashtable itemDict = (Hashtable)kvpair.Value;
			
			if (itemDict.ContainsKey("Image"))
			{
				item.image = (string)itemDict["Image"];
				// A .png or .jpg value is a file name and keeps only its base name; any other
				// value is kept whole and flagged as a building image.
				if (item.image.EndsWith(".png") || item.image.EndsWith(".jpg"))
					item.image = Path.GetFileNameWithoutExtension(item.image);
				else
					item.isImageBuilding = true;
			}
			else
				Log.Warning("Task " + item.name + " image == null");
			
			string typeString = string.Empty;
			if (itemDict.ContainsKey("Type"))
				typeString = (string)itemDict["Type"];
			else
				Log.Warning("Task " + item.name + " Type == null");
			
			if (itemDict.ContainsKey("DestID"))
				item.destID = (string)itemDict["DestID"];
			else
			{
				item.destID = string.Empty;
				Log.Warning("Task " + item.name + " destID == null");
			}
			
			// A missing Type leaves an empty string, which is passed along with build as the
			// fallback.
			item.type = StringConverter.TryToEnum<eTaskType>(typeString, eTaskType.build);
			
			if (itemDict.ContainsKey("Count"))
			{
				string tmpStr = itemDict["Count"].ToString();
				// Character 160 is the non-breaking space; it is stripped because int.Parse would
				// throw on it, e.g. "1 000" written with that space becomes 1000.
				if( tmpStr.IndexOf(System.Convert.ToChar(160)) >= 0 )
				{
					tmpStr = tmpStr.Replace(System.Convert.ToString(System.Convert.ToChar(160)), string.Empty);
				}	
				
				item.count = int.Parse( tmpStr );
			}
			
			if (item.type == eTaskType.upgradeBuild)
			{
				if (itemDict.ContainsKey("Level"))
					item.level = int.Parse(itemDict["Level"] + "");
				
				// upgradeBuild tasks get a level of at least 2, whether Level is missing, 0 or 1.
				if (item.level < 2) item.level = 2;
			}
			
			// Appending "" turns the value into a string, so an empty CostSkip keeps costSkip at 0
			// instead of reaching int.Parse.
			if (
				itemDict.ContainsKey("CostSkip") &&
				itemDict["CostSkip"] + "" != ""
				)
				item.costSkip = int.Parse(itemDict["CostSkip"] + "");
			
			tasks.Add(item.name, item);
		}
		
		return tasks;
	}
	
	public string localizedName
	{
		get
		{
			return Localize.Text("task_" + name + "_name");
		}
	}
	
	public string localizedDescription
	{
		get
		{
			return Localize.Text("task_" + name + "_description");
		}
	}

	// don't localize mini quests task's strings !
	static IList<eTaskType> mMiniQuestTaskTypes;
	public static IList<eTaskType> miniQuestTaskTypes
	{
		get
		{
			if (mMiniQuestTaskTypes == null)
			{
				// Keeps only values of 256 and above, so NONE and every ordinary type are
				// excluded; the list is built on first access and cached.
				mMiniQuestTaskTypes = new List<eTaskType>(
						from val in ((eTaskType[])global::System.Enum.GetValues(typeof(eTaskType)))
						where val >= eTaskType.miniQuestReachAndSellProduct
						select val
				);
			}

			return mMiniQuestTaskTypes;
		}
	}

	static HashSet<string> miniQuestTaskNames;
	/// <summary>
	/// Matches enum names exactly, so it recognizes names produced by GenerateMiniQuestTask via
	/// ToString, but not plist task names unless they spell a mini quest type.
	/// </summary>
	public static bool IsMiniQuestName(string name)
	{
		if (miniQuestTaskNames == null)
		{
			miniQuestTaskNames = new HashSet<string>(miniQuestTaskTypes.Select(t => t.ToString()));
		}

		return miniQuestTaskNames.Contains(name);
	}

	public static TaskData GenerateMiniQuestTask(eTaskType taskType, string destId, string image, int count, int costSkip)
	{
		return new TaskData
		{
			name = taskType.ToString(),
			type = taskType,
			destID = destId,
			image = image,
			count = count,
			costSkip = costSkip
		};
	}

	#region IInfo implementation
	/// <summary>
	/// The type is written as a string under "typeS" and never under the numeric "type" key, so
	/// Restore's numeric branch applies only to data carrying that key.
	/// </summary>
	void IInfo.Store(IInfoStorage storage)
	{
		storage.SetNotDefaultValue("name", name);
		storage.SetNotDefaultValue("image", image);
		storage.SetNotDefaultValue("typeS", StringConverter.EnumToString<eTaskType>(type));
		storage.SetNotDefaultValue("destID", destID);
		storage.SetNotDefaultValue("count", count);
		storage.SetNotDefaultValue("level", level);
		storage.SetNotDefaultValue("costSkip", costSkip);
		storage.SetNotDefaultValue("isImgBld", isImageBuilding);
	}

	void IInfo.Restore(IInfoStorage storage)
	{
		name = storage.GetString("name");
		image = storage.GetString("image");
		if(storage.Contains("type"))
		{
			// E.g. 15 maps to 256 and 17 to 258; current enum values 15 to 23 therefore cannot be
			// produced by this branch.
			int tmp = storage.GetInt32("type");
		
			// legacy numeric types: values from 15 upward map onto the mini quest types starting at 256
			if (tmp >= 15)
				type = (eTaskType)(tmp - 15 + (int)eTaskType.miniQuestReachAndSellProduct);
			else
				type = (eTaskType)tmp;
		}
		else
			type = StringConverter.ToEnum<eTaskType>(storage.GetString("typeS"));

		destID = storage.GetString("destID");
		count = storage.GetInt32("count");
		level =  storage.GetInt32("level");
		costSkip = storage.GetInt32("costSkip");
		isImageBuilding = storage.GetBoolean("isImgBld");
	}
	#endregion
}
