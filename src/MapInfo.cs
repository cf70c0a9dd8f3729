/*
 * Classifies map tiles into coarse building groups by building id, using a table built once from
 * the names of service buildings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapInfo {
	public enum EBuildingGroup {
		EBG_Unknown = 0,
		EBG_Empty,
		EBG_Garbage,
		EBG_Flowers,
		EBG_Roads
	}
	
	// you better do this not every frame :)
	public MapInfo(DataCore dataCore) {
		_idToGroup = new Dictionary<int, EBuildingGroup>();
		foreach(KeyValuePair<string, BuildingData> kvp1 in dataCore.buildData) {
			BuildingData data = kvp1.Value;
			if(data.BuildType == BuildingTypeEnum.SERVICE) {
				// Keys are lowercased before matching, and the first matching pattern wins, so
				// "garbage_road" becomes Garbage; service buildings matching no pattern stay
				// unmapped.
				string name = kvp1.Key.ToLower();
				int id = data.Id;
				if(name.Contains("garbage_")) {
					_idToGroup[id] = EBuildingGroup.EBG_Garbage;
					continue;
				}
				if(name.Contains("flower_")) {
					_idToGroup[id] = EBuildingGroup.EBG_Flowers;
					continue;
				}
				if (name.Contains("road")) {
					_idToGroup[id] = EBuildingGroup.EBG_Roads;
					continue;
				}
			}
		}
		// Set after the loop, so id -1 is always Empty even if some building used that id.
		_idToGroup[-1] = EBuildingGroup.EBG_Empty;
	}
	
	public EBuildingGroup BuildingTypeGroupAt(int x, int y) {
		DataCore data = DataCore.Instance;
		if(data.MapRect.Contains(new Vector2(x, y))) {
			// Row-major index: x=3, y=2 reads tilesFill[2*MAP_SIZE+3]; this reads the singleton,
			// not the DataCore given to the constructor.
			int id = data.tilesFill[y * DataCore.MAP_SIZE + x];
			EBuildingGroup group;
			if(_idToGroup.TryGetValue(id, out group)) {
				return group;
			}
		}
		return EBuildingGroup.EBG_Unknown;
	}
	
	public EBuildingGroup BuildingTypeGroupById(int id) {
		EBuildingGroup group;
		if(_idToGroup.TryGetValue(id, out group)) {
			return group;
		}
		return EBuildingGroup.EBG_Unknown;
	}
	
	private Dictionary<int, EBuildingGroup> _idToGroup;
}
