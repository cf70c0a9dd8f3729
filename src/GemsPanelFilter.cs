/*
 * Filters a gem list for a building by property type and by immortality. The static map lists the
 * property types allowed for each building type. SetBuilding must run first: it shows one color
 * entry per allowed type and maps each type to its entry. GetFilteredGems then narrows the
 * caller's list in place, using the selected entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GemsPanelFilter : MonoBehaviour 
{
	/// <summary>
	/// SetBuilding reads this map by indexer, so the building's type must be one of these four
	/// keys.
	/// </summary>
	public static readonly Dictionary<BuildingTypeEnum, List<GemsData.PropertyType>> GemTypesPerBuildingType = new Dictionary<BuildingTypeEnum, List<GemsData.PropertyType>>
	{
		{
			BuildingTypeEnum.RESIDENCE,
				new List<GemsData.PropertyType>
				{
					GemsData.PropertyType.IncreaseRent,
					GemsData.PropertyType.DecreaseRentCollectionTime,
					GemsData.PropertyType.DecreaseHappinessLosing,
					GemsData.PropertyType.AllwaysGiveTool,
				}
		},
		{
			BuildingTypeEnum.DECOR,
			new List<GemsData.PropertyType>
				{
					GemsData.PropertyType.IncreaseEcologyBonus
				}
		},
		{
			BuildingTypeEnum.BUSINESS,
			new List<GemsData.PropertyType>
				{
					GemsData.PropertyType.IncreaseHappinessBonus,
					GemsData.PropertyType.DecreaseHappinessCollectionTime,
					GemsData.PropertyType.IncreaseHappyRadius,
					GemsData.PropertyType.MomentalRentInRadius,
					GemsData.PropertyType.GiveMaxHappiness,
				}
		},
		{
			BuildingTypeEnum.PRODUCTION,
			new List<GemsData.PropertyType>
				{
					GemsData.PropertyType.DecreaseProductionTime,
					GemsData.PropertyType.DecreaseProductionCost,
					GemsData.PropertyType.AdditionalProduct,
					GemsData.PropertyType.MomentalProduction,
					GemsData.PropertyType.Protection,
				}
		},
	};

	public AlignObjects filterAlign;
	public GemsPanelFilterEntry[] colors;
	public GemsPanelFilterEntry eternal;
	public System.Action onFilterChanged;
	
	private Dictionary<GemsData.PropertyType, GemsPanelFilterEntry> gemTypesDict;
	
	public void SetBuilding(TileBuilding building)
	{
		// The shared static list is copied here and, without breakdown, entries are removed from
		// the copy only.
		var types = new List<GemsData.PropertyType>(GemsPanelFilter.GemTypesPerBuildingType[building.BuildType]);
		// Without breakdown, a residence keeps 3 of its 4 types, so colors[3] and later entries
		// are hidden.
		if (!UserProfile.BreakdownEnabled)
		{
			types.RemoveAll(t => t == GemsData.PropertyType.AllwaysGiveTool || t == GemsData.PropertyType.Protection);
		}
		
		// The dictionary is created once and reused, and entries are overwritten for each type
		// shown again.
		if (gemTypesDict == null)
		{
			gemTypesDict = new Dictionary<GemsData.PropertyType, GemsPanelFilterEntry>();
		}
		
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i].gameObject.SetActive(i < types.Count);
			
			if (i < types.Count)
			{
				gemTypesDict[types[i]] = colors[i];
				
				colors[i].SetGemType(types[i]);
				colors[i].onToggle = onFilterToggle;
			}
		}
		
		eternal.onToggle = onFilterToggle;

		filterAlign.ForceAlign();
	}
	
	private void onFilterToggle()
	{
		onFilterChanged.Fire();
	}
	
	public void GetFilteredGems(List<GemStone> stones)
	{
		bool anyColorSelected = false;
		for (int i = 0; i < colors.Length; i++)
		{
			if (colors[i].Selected)
			{
				anyColorSelected = true;
				break;
			}
		}

		// With no color selected, the type step is skipped. Otherwise a stone stays only if its
		// first property type maps to a selected entry. The loop runs backwards so removals don't
		// shift unvisited indices.
		if (anyColorSelected)
		{
			for (int i = stones.Count - 1; i >= 0; i--)
			{
				if (!gemTypesDict.ContainsKey(stones[i].FirstPropertyType) || !gemTypesDict[stones[i].FirstPropertyType].Selected)
					stones.RemoveAt(i);
			}
		}
		
		// This applies on top of the color filter, so both conditions must hold.
		if (eternal.Selected)
		{
			stones.RemoveAll(s => !s.IsImmortal);
		}
	}
}
