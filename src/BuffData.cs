/*
 * Reads buff definitions from the "Buffs" table of a parsed property list into a dictionary keyed
 * by buff name. Type strings are mapped to eType and durations are scaled to seconds, and
 * ObjectByName later fetches a parsed buff through DataCore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using ALNOMEX;

public struct BuffData
{
	public enum eType
	{
		XP_INCREASE,
		COINS_INCREASE,
		PRODUCTION_BREAK_TIMEOUT,
		AUTO_FEE_COLLECT,
		COLLECTION_DROP_INCREASE,
	}
	
	public string name;
    public string image;
    public BuffData.eType type;
    public int cost;
    public int duration;
    public int percentIncrease;

	/// <summary>
	/// Returns an empty dictionary when there is no "Buffs" key; numeric fields that are absent
	/// stay 0.
	/// </summary>
	public static Dictionary<string, BuffData> ParseBuffs(Hashtable plist)
	{
		Dictionary<string, BuffData> buffs;
		
		buffs = new Dictionary<string, BuffData>();
		
		if (!plist.Contains("Buffs"))
		{
			return buffs;
		}
		
		Hashtable buffsRoot = (Hashtable)plist["Buffs"];
		
        foreach (DictionaryEntry keyValuePair in buffsRoot)
		{
			BuffData buff;
            
			buff = new BuffData();
			buff.name = (string)keyValuePair.Key;
			
			Hashtable buffDataTable = (Hashtable)keyValuePair.Value;
			
			if (buffDataTable.ContainsKey("Image"))
			{
				buff.image = Path.GetFileNameWithoutExtension(((string)buffDataTable["Image"]));
			} else
			{
				buff.image = "";
				ALNOMEX.Log.Warning("BuffData "+buff.name+" image == null");
			}
			
			
			string typeStr = "";
			
			if (buffDataTable.ContainsKey("Type"))
			{
				typeStr = (string)buffDataTable["Type"];
			} else
			{
				ALNOMEX.Log.Warning("BuffData "+buff.name+" type == null");
			}
			
			// A missing or unrecognised type string matches no case, so the field keeps its
			// default, XP_INCREASE.
			switch (typeStr)
			{
				case "XPincrease":
			        buff.type = BuffData.eType.XP_INCREASE;
					break;
				
				case "CoinsIncrease":
			        buff.type = BuffData.eType.COINS_INCREASE;
					break;
				
				case "ProductionBreakTimeout":
			        buff.type = BuffData.eType.PRODUCTION_BREAK_TIMEOUT;
					break;
				
				case "AutoFeeCollect":
			        buff.type = BuffData.eType.AUTO_FEE_COLLECT;
					break;
				
				case "CollectionDropIncrease":
			        buff.type = BuffData.eType.COLLECTION_DROP_INCREASE;
					break;
			}
			
			if (buffDataTable.ContainsKey("Cost"))
			{
				// The value is unboxed as int, so any other boxed type throws
				// InvalidCastException. Rounding an int leaves it unchanged.
				buff.cost = Mathf.RoundToInt((int)buffDataTable["Cost"]);
			}

			if (buffDataTable.ContainsKey("Duration"))
			{
				// Multiplied by 60, so 30 becomes 1800, reading the stored value as minutes and
				// keeping seconds.
				buff.duration = Mathf.RoundToInt((int)buffDataTable["Duration"]) * 60;
			}
			
			if (buffDataTable.ContainsKey("PercentIncrease"))
			{
				buff.percentIncrease = Mathf.RoundToInt((int)buffDataTable["PercentIncrease"]);
			}
			
			buffs.Add(buff.name, buff);
		}
		return buffs;
	}
	
	public string localizedName { get { return Localize.Text("buff_" + name + "_name"); } }
	
	public void CheckLocalizedStrings()
    {
		// A result that is blank or equal to its own key is traced as a missing translation.
		if (this.localizedName == "buff_" + name + "_name" || localizedName.Trim().Length == 0)
        {
			ALNOMEX.Log.Trace("Error : Buff " + name + " localized name == NULL!");
		}
    }
    public static BuffData ObjectByName(string name) { return DataCore.Instance.buffData[name]; }
}
