// Collection item (tool) config record: one entry of the "Collections" table of the Config plist.
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class CollectionData
{
	public string Name { get; private set; }
	public string Image { get; private set; }
	public int Level { get; set; }
	public int CostRealMoney { get; private set; }

	// Null for a name that is no collection item.
	public static CollectionData ObjectByName(string name) { CollectionData c; return DataCore.Instance.collectionData.TryGetValue(name, out c) ? c : null; }

	/// <summary>
	/// Enumerates the dictionary that DataCore holds at the time of the call; a later LoadConfig
	/// puts a new dictionary in its place, and an enumerable taken earlier does not follow it.
	/// </summary>
	public static IEnumerable<CollectionData> Collections() { return DataCore.Instance.collectionData.Values; }

	public static Dictionary<string, CollectionData> ParseCollections(Hashtable plist)
	{
		Dictionary<string, CollectionData> items = new Dictionary<string, CollectionData>();
		// A missing plist or table gives an empty dictionary, so lookups by name then return null.
		if (plist == null || !plist.Contains("Collections"))
			return items;
		foreach (DictionaryEntry kvpair in (Hashtable)plist["Collections"])
		{
			Hashtable d = (Hashtable)kvpair.Value;
			CollectionData c = new CollectionData();
			c.Name = (string)kvpair.Key;
			// Keeps only the bare file name: "icons/hammer.png" becomes "hammer". With no Image
			// entry, the item's own name is used.
			c.Image = d.ContainsKey("Image") ? Path.GetFileNameWithoutExtension((string)d["Image"]) : c.Name;
			c.Level = BuildingData.Int(d, "Level", int.MinValue);
			c.CostRealMoney = BuildingData.Int(d, "CostRealMoney", 0);
			items.Add(c.Name, c);
		}
		return items;
	}

	/// <summary>
	/// Builds the localization key from the name, e.g. "hammer" looks up "collection_hammer_name".
	/// </summary>
	public string localizedName { get { return Localize.Text("collection_" + Name + "_name"); } }
	public string localizedDescription { get { return Localize.Text("collection_" + Name + "_description"); } }

	public override string ToString() { return Name; }
}
