/*
 * Gives a fixed set of quest buildings a second role as production buildings. Each listed building
 * name maps through SpecialBuildingDescs to a production BuildingData and an optional special
 * breakdown. When the quest reaches its last level, or when a building loads already at that
 * level, BuildData is swapped for the production data. The quest data is kept in mSavedBuildData,
 * which Name and GetInitialBuildingData read back. The breakdown properties prefer the special
 * breakdown when one is configured.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpecialBuildingDesc
{
	public string TileBuildingName;
	public string ProductionResourceName;
	public string BreakdownResourceName;
}

public class TileSpecialBuilding : TileBuilding
{
	public class Factory
	{
		public static TileSpecialBuilding Create(string name, Vector2 position)
		{
			var s = new TileSpecialBuilding(name);
			s.PostCreate(position);
			return s;
		}

		internal static TileBuilding Construct(string name, Vector2 position)
		{
			return new TileSpecialBuilding(name) { Position = position };
		}
	}

	BuildingData mSavedBuildData;
	BreakdownData mSpecialBreakdown;

	protected TileSpecialBuilding(string name)
		: base(name, BuildingData.ObjectByName(name))
	{
		// name must be listed in SpecialBuildingDescs, because Find returns null otherwise and
		// reading its fields throws. An empty BreakdownResourceName leaves mSpecialBreakdown null,
		// so the breakdown properties fall back to ActiveBreakdown.
		var specialDesc = Find(name);
		this.ProductionBuildingData = BuildingData.ObjectByName(specialDesc.ProductionResourceName);
		if (!string.IsNullOrEmpty(specialDesc.BreakdownResourceName))
			this.mSpecialBreakdown = DataCore.Instance.breakdownData[specialDesc.BreakdownResourceName];
	}

	static Dictionary<string, SpecialBuildingDesc> _namedSpecialBuldingDescs;
	static Dictionary<string, SpecialBuildingDesc> namedSpecialBuldingDescs
	{
		get
		{
			// Built once, on first access, with ordinal keys. Add throws if two descriptions share
			// a TileBuildingName.
			if (_namedSpecialBuldingDescs == null)
			{
				_namedSpecialBuldingDescs = new Dictionary<string, SpecialBuildingDesc>(System.StringComparer.Ordinal);
				foreach (var desc in SpecialBuildingDescs)
					_namedSpecialBuldingDescs.Add(desc.TileBuildingName, desc);
			}
			return _namedSpecialBuldingDescs;
		}
	}

	public static bool IsSpecial(string TileBuildingName)
	{
		return namedSpecialBuldingDescs.ContainsKey(TileBuildingName);
	}

	public static bool IsSpecialProduction(string ProductionName)
	{
		return FindByProduction(ProductionName) != null;
	}

	public static SpecialBuildingDesc Find(string TileBuildingName)
	{
		SpecialBuildingDesc result;
		// Returns null for an unknown name instead of throwing.
		namedSpecialBuldingDescs.TryGetValue(TileBuildingName, out result);
		return result;
	}

	public static readonly List<SpecialBuildingDesc> SpecialBuildingDescs = new List<SpecialBuildingDesc>
	{
		new SpecialBuildingDesc{ TileBuildingName = "quest_house13", ProductionResourceName = "tree_production", BreakdownResourceName = "tree_breakdown" },
		new SpecialBuildingDesc{ TileBuildingName = "quest_house9", ProductionResourceName = "lake_production", BreakdownResourceName = string.Empty },
		new SpecialBuildingDesc{ TileBuildingName = "quest_house17", ProductionResourceName = "shellfish_production", BreakdownResourceName = "tree_breakdown" },
		new SpecialBuildingDesc{ TileBuildingName = "volcano", ProductionResourceName = "volcano_production", BreakdownResourceName = "sabotage" }
	};

	public BuildingData ProductionBuildingData { get; set; }

	public int productionMinLevel
	{
		get { return ProductionBuildingData.MinLevel; }
	}

	public static SpecialBuildingDesc FindByProduction(string productionResourceName)
	{
		// Linear search that returns the first description with a matching production name, or
		// null.
		return SpecialBuildingDescs.Find(i => i.ProductionResourceName == productionResourceName);
	}
		
	public override string Name 
	{
		get 
		{  
			if (mSavedBuildData != null && this.isCompleteSequence) // just for safety
				return mSavedBuildData.Name;

			return base.Name;
		}
	}

	public override string BreakdownImage 
	{ 
		get 
		{
			if (mSpecialBreakdown != null)
				return mSpecialBreakdown.Image;
			else
				return ActiveBreakdown.Image;
		} 
	}

	public override string BreakdownName
	{
		get 
		{
			if (mSpecialBreakdown != null)
				return mSpecialBreakdown.localizedName;
			else
				return ActiveBreakdown.localizedName;
		} 
	}
	
	public override string BreakdownDescription
	{
		get 
		{
			if (mSpecialBreakdown != null)
				return mSpecialBreakdown.localizedDescription;
			else
				return ActiveBreakdown.localizedDescription;
		}
	}

	#region Create
	protected void PostCreate(Vector2 position)
	{
		base.PostCreate(position);

		// Animation runs only in the PRODUCTION state.
		if (BuildState != BuildingState.PRODUCTION)
			PauseAnimation();
	}
	#endregion

	#region Load
	public override void PostLoad()
	{
		base.PostLoad();

		if (BuildState != BuildingState.PRODUCTION)
			PauseAnimation();

		// A building saved at its last level loads with quest data in BuildData, so the same swap
		// that OnQuestBuildingLastResearch does at level-up is repeated on every load.
		if (this.isCompleteSequence)
		{
			mSavedBuildData = BuildData;
			BuildData = ProductionBuildingData;
		}
		
	}
	#endregion

	protected override BuildingData GetInitialBuildingData()
	{
		// While the production data is active, the original quest data sits in mSavedBuildData;
		// otherwise BuildData is itself the initial data.
		var result = BuildData == ProductionBuildingData ? mSavedBuildData : BuildData;
		if (result == null)
			throw new InvalidOperationException("Get initial quest data failed.");
		return result;
	}

	protected bool isCompleteSequence
	{
		get
		{
			return Level >= MaxLevel;
		}
	}

	protected override void OnQuestBuildingLevelUp()
	{
		base.OnQuestBuildingLevelUp();

		if (this.isCompleteSequence)
			this.OnQuestBuildingLastResearch();
	}

	protected void OnQuestBuildingLastResearch()
	{
		// The quest data must be saved before BuildData is replaced, or Name and
		// GetInitialBuildingData lose it. The building then goes idle and opens, and its animation
		// pauses because it is not in PRODUCTION.
		mSavedBuildData = BuildData;
		BuildData = ProductionBuildingData;

		SetBuildState(BuildingState.IDLE);
		BaloonClick_OpenBuilding();
		PauseAnimation();
	}
}
