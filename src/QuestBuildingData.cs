// Quest (hidden) building config record: one entry of the "QuestBuildings" table of the Config plist, a building
// that stands at a fixed map cell and belongs to quests by its key.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestBuildingData
{
	public string key { get; private set; }
	public string buildName { get; private set; }
	public float positionX { get; private set; }
	public float positionY { get; private set; }

	// Whether each quest building's cell lies on open territory, worked out once and kept until the map changes.
	static readonly Dictionary<string, bool> accessibleCache = new Dictionary<string, bool>();

	public static void ClearCache()
	{
		accessibleCache.Clear();
	}

	// True when the cell is on no territory or on one the player has bought.
	public bool IsAccessible
	{
		get
		{
			bool result;
			if (accessibleCache.TryGetValue(key, out result))
				return result;
			int territory = Render.Getlayer_Ground().SelectedArea(new Vector2(positionX, positionY));
			result = territory < 0 || !DataCore.Instance.territories.ContainsKey(territory) || DataCore.Instance.territories[territory].purchased;
			accessibleCache[key] = result;
			return result;
		}
	}

	public static Dictionary<string, QuestBuildingData> ParseQuestBuildings(Hashtable plist)
	{
		Dictionary<string, QuestBuildingData> items = new Dictionary<string, QuestBuildingData>();
		if (plist == null || !plist.Contains("QuestBuildings"))
			return items;
		foreach (DictionaryEntry kvpair in (Hashtable)plist["QuestBuildings"])
		{
			Hashtable d = (Hashtable)kvpair.Value;
			QuestBuildingData q = new QuestBuildingData();
			q.key = (string)kvpair.Key;
			q.buildName = BuildingData.Str(d, "Building", q.key);
			q.positionX = BuildingData.Float(d, "PositionX", 0f);
			q.positionY = BuildingData.Float(d, "PositionY", 0f);
			items.Add(q.key, q);
		}
		ClearCache();
		return items;
	}
}
