/*
 * Loads breakdown repair requirements from a parsed property-list table, then answers storage and
 * currency questions about them. ParseBreakdowns turns each entry under "Breakdowns" into a
 * BreakdownData with a name, an image, an unlock level and a list of collection items with counts,
 * resolved against the supplied collection catalogue. The instance members compare those counts
 * with stored items through DataCore, withdraw the items, or buy the shortfall with rubies.
 * ListOfAvailible picks breakdowns by the player's level and may also raise DataCore's active
 * breakdown level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using ALNOMEX;

public class BreakdownData
{
    private string name;
    private string image;
    private int level;
    private List<RepairItemEntry> itemsToRepair;

    public BreakdownData() { }

    public virtual string Name { get { return name; } }

    public virtual string Image { get { return image; } }

    public virtual int Level { get { return level; } }

    public virtual List<RepairItemEntry> ItemsToRepair { get { return itemsToRepair; } }

	/// <summary>
	/// Returns an empty dictionary when the table has no "Breakdowns" key. Each entry's key becomes
	/// the name and its value must be a table. A collection name missing from collectionData makes
	/// the lookup throw KeyNotFoundException.
	/// </summary>
	public static Dictionary<string, BreakdownData> ParseBreakdowns(Hashtable plist, Dictionary<string, CollectionData> collectionData)
	{
		Dictionary<string, BreakdownData> breakdowns;

		breakdowns = new Dictionary<string, BreakdownData>();
		
		if (!plist.Contains("Breakdowns"))
		{
			return breakdowns;
		}
		
		Hashtable breakdownsRoot = (Hashtable)plist["Breakdowns"];
		
        foreach (DictionaryEntry keyValuePair in breakdownsRoot)
		{
			BreakdownData breakdown;
            
			breakdown = new BreakdownData();
			breakdown.name = (string)keyValuePair.Key;
			
			Hashtable breakdownDataTable = (Hashtable)keyValuePair.Value;

            List<KeyValuePair<string, int>> itemsToRepairParams = new List<KeyValuePair<string, int>>();

            if (breakdownDataTable.ContainsKey("Collections"))
            {
                // Every listed collection starts with a count of 0, and counts are then filled in
                // by position from "CollectionsCount".
                foreach (string s in (ArrayList)breakdownDataTable["Collections"]) itemsToRepairParams.Add(new KeyValuePair<string, int>(s, 0));

                if (breakdownDataTable.ContainsKey("CollectionsCount"))
                {
                    // The i-th count pairs with the i-th collection, so Collections [a, b, c] with
                    // CollectionsCount [2, 5] gives a:2, b:5, c:0. More counts than collections
                    // throws InvalidOperationException, and a count left at 0 later makes
                    // TryWithdrawItemsForRepair throw.
                    int i = -1; foreach (int i2 in (ArrayList)breakdownDataTable["CollectionsCount"]) { if ((++i) >= itemsToRepairParams.Count) throw new InvalidOperationException(); itemsToRepairParams[i] = new KeyValuePair<string, int>(itemsToRepairParams[i].Key, i2); }
                }
            }

            breakdown.itemsToRepair = new List<RepairItemEntry>(itemsToRepairParams.Count);
            foreach (KeyValuePair<string, int> s in itemsToRepairParams) breakdown.itemsToRepair.Add(new RepairItemEntry(collectionData[s.Key], s.Value));

            if (breakdownDataTable.ContainsKey("Image"))
			{
				// Only the bare file name is kept, so "ui/gear.png" is stored as "gear".
				breakdown.image = Path.GetFileNameWithoutExtension(((string)breakdownDataTable["Image"]));
			} else
			{
				ALNOMEX.Log.Warning("BreakdownData "+breakdown.Name+" image == null");
			}
            if (breakdownDataTable.ContainsKey("Level"))
            {
                // The value is turned into text by concatenation and then parsed, so either a
                // boxed number or numeric text works. Without the key the level stays 0.
                breakdown.level = Int32.Parse(breakdownDataTable["Level"] + "");
            }
            breakdowns.Add(breakdown.Name, breakdown);
		}
		return breakdowns;
	}
	
	public string localizedName { get { return Localize.Text("breakdown_" + Name + "_name"); } }
	public string localizedDescription { get { return Localize.Text("breakdown_" + Name + "_description"); } }
	
	public void CheckLocalizedStrings()
    {
		// A result that is blank or equal to its own lookup key counts as a missing translation;
		// it is only traced, never thrown.
		if (this.localizedName == "breakdown_" + Name + "_name" || localizedName.Trim().Length == 0)
        {
			ALNOMEX.Log.Trace("Error : Breakdown " + Name + " localized name == NULL!");
		}

        if (this.localizedDescription == "breakdown_" + Name + "_description" || localizedDescription.Trim().Length == 0)
        {
			ALNOMEX.Log.Trace("Error : Breakdown " + Name + " localized description == NULL!");
		}

    }

    /// <summary>
    /// Full real-money price of every required item, ignoring what is stored: 3 items at 5 plus 2
    /// at 4 gives 23.
    /// </summary>
    public int CostRealMoney { get { int s = 0; foreach (RepairItemEntry i in this.itemsToRepair) s += i.RepairItem.CostRealMoney * i.Count; return s; } }
    /// <summary>
    /// Lazy iterator that queries storage again on each enumeration and yields only the shortfall,
    /// so needing 3 with 1 stored yields 2.
    /// </summary>
    public IEnumerable<KeyValuePair<CollectionData, int>> GetInsufficientItems() { foreach (RepairItemEntry i in this.itemsToRepair) { int storedCount = DataCore.CountCollectionItemInStorage(i.RepairItem.Name); if (storedCount < i.Count) yield return new KeyValuePair<CollectionData, int>(i.RepairItem, i.Count - storedCount); } }
    public int InsufficientItemsCostRealMoney { get { int s = 0; foreach (KeyValuePair<CollectionData, int> i in GetInsufficientItems()) s += i.Key.CostRealMoney * i.Value; return s; } }

    public bool CanFixBrokenProduction
    {
        get
        {
            foreach (RepairItemEntry s in this.ItemsToRepair) { int count = DataCore.CountCollectionItemInStorage(s.RepairItem.Name); if (count < s.Count) return false; }
            return true;
        }
    }
    /// <summary>
    /// All counts are checked before any withdrawal. A zero count throws partway through the loop,
    /// after the earlier items have already been used.
    /// </summary>
    public bool TryWithdrawItemsForRepair() { if (!CanFixBrokenProduction) return false; foreach (RepairItemEntry i in this.itemsToRepair) { int count = i.Count; if (count == 0) throw new InvalidOperationException("Bad repair. Count is zero. Item name:" + i.RepairItem.Name); DataCore.UseCollectionItem(i.RepairItem.Name, count); } return true; }
    public void WithdrawItemsForRepair() { if (!this.TryWithdrawItemsForRepair()) throw new InvalidOperationException("Cant Withdraw items for repair."); }
    /// <summary>
    /// Checks the total once, then charges each shortfall separately; if one charge fails it
    /// returns false and keeps the earlier purchases. With nothing missing it returns true without
    /// charging or playing a sound.
    /// </summary>
    public bool ExchangeRubiesToInsufficientItems() { int m = this.InsufficientItemsCostRealMoney; if (m == 0) return true; if (!DataCore.CanUseRubies(m)) return false; foreach (KeyValuePair<CollectionData, int> i in GetInsufficientItems()) { int v = i.Key.CostRealMoney * i.Value; if (!DataCore.UseRubies(v, false)) return false; Analytics.InventoryItemBuy(i.Key.Name, i.Value); DataCore.AddCollectionItemToCollectionStorage(i.Key.Name, i.Value); } AudioManager.PlaySound(AudioManager.SoundID.RUBIES_SPENT); return true; }

    public static BreakdownData ObjectByName(string name) { return DataCore.Instance.breakdownData[name]; }
    /// <summary>
    /// Walks the dictionary in enumeration order. The first breakdown whose level is above
    /// activeBreakdownLevel and at most the player level raises activeBreakdownLevel and is
    /// returned alone; otherwise every breakdown at or below the player level is returned. With
    /// active 2, player 5 and levels 1 then 3, only the level-3 one comes back and active becomes
    /// 3.
    /// </summary>
    public static List<BreakdownData> ListOfAvailible() { List<BreakdownData> s = new List<BreakdownData>(); DataCore d = DataCore.Instance; foreach (KeyValuePair<string, BreakdownData> e in d.breakdownData) if (d.activeBreakdownLevel < e.Value.Level && e.Value.Level <= d.level) { d.activeBreakdownLevel = e.Value.Level; s = new List<BreakdownData>(); s.Add(e.Value); return s; } else if (e.Value.Level <= d.level) s.Add(e.Value); return s; }

    public bool EnoughTools()
    {
        bool b = true;
        // Same test as CanFixBrokenProduction, but reads collectionStorage directly and treats an
        // absent item as 0 stored.
        foreach (RepairItemEntry e in this.itemsToRepair) { if (e.Count > ((DataCore.Instance.collectionStorage.ContainsKey(e.RepairItem.Name) ? DataCore.Instance.collectionStorage[e.RepairItem.Name] : 0))) { b = false; break; } }
        return b;
    }

    /// <summary>
    /// Fixed pair of a collection item and how many of it one repair needs.
    /// </summary>
    public class RepairItemEntry
    {
        private CollectionData repairItem;
        private int count;

        public RepairItemEntry(CollectionData repairItem, int count) { this.repairItem = repairItem; this.count = count; }
        public CollectionData RepairItem { get { return this.repairItem; } }
        public int Count { get { return this.count; } }
    }
}
