/*
 * Holds one technology's costs, research time and per-level tables parsed from the "Technologies"
 * plist section, plus lookups against DataCore. ParseTechnologies fills one object per entry,
 * multiplying the coin cost by ten under price variant "b" and supplying fixed level tables when
 * they are absent. CanLearn, ObjectByName and GetProductIdUsedByTech read DataCore.Instance, so
 * they need it populated first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class TechnologyData
{
	public string name; //key in "Technologies" hash
	public string image;
	public string root;
	public int level;
	
	public int cardNumber;
	public int costGameMoney;
	public int costRealMoney;
	public int researchTime;
	
	public List<int> levelNeedItems;
	public List<int> levelRubyRewards;

	/// <summary>
	/// Returns the key of the first product, in dictionary enumeration order, whose Technology
	/// equals this name, or the technology name itself when none matches.
	/// </summary>
	public string GetProductIdUsedByTech()
	{
		foreach (var pair in DataCore.Instance.productData)
		{
			if(pair.Value.Technology == name)
				return pair.Key;
		}

		return name;
	}

	public static Dictionary<string, TechnologyData> ParseTechnologies(Hashtable plist)
	{
		Dictionary<string, TechnologyData> items = new Dictionary<string, TechnologyData>();
		
		if (!plist.Contains("Technologies"))
			return items;
		
		Hashtable newPlist = (Hashtable)plist["Technologies"];
		foreach (DictionaryEntry kvpair in newPlist)
		{
			TechnologyData item = new TechnologyData();
			item.name = (string)kvpair.Key;
			
			Hashtable itemDict = (Hashtable)kvpair.Value;
			
			if (itemDict.ContainsKey("Image"))
				item.image = Path.GetFileNameWithoutExtension((string)itemDict["Image"]);
			else
				ALNOMEX.Log.Warning("TechnologyData " + item.name + " image == null");
			
			// root is left empty after parsing; no plist key sets it.
			item.root = string.Empty;
			
			if (itemDict.ContainsKey("CardNumber"))
				item.cardNumber = int.Parse(itemDict["CardNumber"] + "");
			
			if (itemDict.ContainsKey("Level"))
				item.level = int.Parse(itemDict["Level"] + "");
			
			if (itemDict.ContainsKey("ResearchTime"))
				item.researchTime = BuildingData.ParseSecondsFromDate(itemDict["ResearchTime"] + "");
			
			// Under price variant "b" a cost of 250 becomes 2500; the real-money cost below is not
			// scaled.
			if (itemDict.ContainsKey("CostGameMoney"))
				item.costGameMoney = int.Parse(itemDict["CostGameMoney"] + "") *
				 					 (ABTester.GetValue("price").ToLower().Equals("b") ? 10 : 1);
			
			if (itemDict.ContainsKey("CostRealMoney"))
				item.costRealMoney = int.Parse(itemDict["CostRealMoney"] + "");
			
			if (itemDict.ContainsKey("ProductLevels"))
			{
				item.levelNeedItems = new List<int>();
				
				// Each list element is cast to string and parsed, so a non-string element or
				// non-numeric text throws.
				foreach (string value in (ArrayList)itemDict["ProductLevels"])
					item.levelNeedItems.Add(int.Parse(value));
			}
			else
			{
				ALNOMEX.Log.Warning("TechnologyData " + item.name + " levelNeedItems == null");
				item.levelNeedItems = new List<int>() {0, 10, 20, 30};
			}
			
			if (itemDict.ContainsKey("LevelsRewards"))
			{
				item.levelRubyRewards = new List<int>();
				
				foreach (string value in (ArrayList)itemDict["LevelsRewards"])
					item.levelRubyRewards.Add(int.Parse(value));
			}
			else
			{
				ALNOMEX.Log.Warning("TechnologyData " + item.name + " levelRubyRewards == null");
				item.levelRubyRewards = new List<int>() {1, 1, 2, 3};
			}
			
			items.Add(item.name, item);
		}
		
		return items;
	}

	public string localizedName
	{
		get
		{
			return Localize.Text("technology_" + name + "_name");
		}
	}
	
	public string localizedDescription
	{
		get
		{
			return Localize.Text("technology_" + name + "_description");
		}
	}
	
	/// <summary>
	/// A result equal to the lookup key itself, or blank, is taken as missing text and only traced,
	/// not thrown.
	/// </summary>
	public void CheckLocalizedStrings()
	{
		if (localizedName == "technology_" + name + "_name" || localizedName.Trim().Length == 0)
			ALNOMEX.Log.Trace("Error : Technology " + name + " localized name == NULL!");
		
		if (localizedDescription == "technology_" + name + "_description" || localizedDescription.Trim().Length == 0)
			ALNOMEX.Log.Trace("Error : Technology " + name + " localized description == NULL!");
	}

	/// <summary>
	/// Both the player level and coins must meet the requirements; nothing is deducted here.
	/// </summary>
	public bool CanLearn()
	{
		DataCore dataCore = DataCore.Instance;

		if (dataCore.level >= level &&
			dataCore.coins >= costGameMoney)
			return true;
		return false;
	}

	/// <summary>
	/// Logs and returns null for an unknown name, so callers must check the result.
	/// </summary>
	public static TechnologyData ObjectByName(string Name)
	{
		if (DataCore.Instance.technologyData.ContainsKey(Name) == false)
		{
			ALNOMEX.Log.Error("Error: Technology:" + Name + " not found");
			return null;
		}
		return DataCore.Instance.technologyData[Name];
	}
}
