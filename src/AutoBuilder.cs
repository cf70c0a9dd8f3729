/*
 * Fills the map with test buildings. BuildRandom places sixteen random buildings of five build
 * types. BuildFromCurrentLevel raises the level to the next multiple of ten, buys land, unlocks
 * technologies, grants coins and rubies, and places a fixed set for levels 10 to 40. Each
 * placement creates a building, finds a spot, registers it with the buildings layer and DataCore,
 * and lays a road to it. A building with no room has its sprites cleared and its object destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public class AutoBuilder
{
	/// <summary>
	/// Set by InitBuilder; both public builders initialize lazily on their first call.
	/// </summary>
	bool		inited;
	DataCore	dataCore;
	TileLayer	layer;

	
	
	
	private void InitBuilder()
	{
		dataCore	= DataCore.Instance;
		layer		= Render.Getlayer_Buildings();
		
		inited		= true;
	}


	public void BuildRandom()
	{
		if(!inited)
			InitBuilder();

		// If no building has one of these five types, indexing buildList below throws.
		List<string>	buildList	= new List<string>();
		foreach(KeyValuePair<string, BuildingData> kvp in dataCore.buildData)
		{
			if(kvp.Value.BuildType == BuildingTypeEnum.BUSINESS
				|| kvp.Value.BuildType == BuildingTypeEnum.DECOR
				|| kvp.Value.BuildType == BuildingTypeEnum.PRODUCTION
				|| kvp.Value.BuildType == BuildingTypeEnum.RESIDENCE
				|| kvp.Value.BuildType == BuildingTypeEnum.VIP
				)
			{
				buildList.Add(kvp.Key);
			}
		}


		// строим рандом случайных зданий
		for(int i=0; i<16; ++i)
		{
			// Each of the sixteen slots gets up to 20 attempts, each with a freshly chosen type,
			// and after 20 failures the slot stays empty.
			int		tryCount		= 0;
			bool	buildOk			= false;
			
			while(!buildOk && tryCount < 20)
			{
				tryCount			+= 1;

				// создаем здание
				ITileBuilding	building	= TileBuilding.Factory.CreateTest(buildList[ UnityEngine.Random.Range(0, buildList.Count)], Vector2.zero);

				// размещаем
				Vector2			pos	= Utilities.FindFreePos(building.Size, false);

				if(pos != Utilities.InvalidFreePos)
				{
					layer.AddTile(building);
					dataCore.AddTile(building, false);
					building.Position	= pos;
					buildOk		= true;

					BuildRoadTo(building);
				}
				else
				{
					building.ClearSprites();
					Object.Destroy(building.Transform.gameObject);
				}
			}
		}
	}


	public void BuildFromCurrentLevel()
	{
		if(!inited)
			InitBuilder();


		// Rounds level+1 up to a multiple of ten: level 0 gives 10, level 9 gives 10, and level 10
		// gives 20.
		int		currentLevel	= 10 * Mathf.CeilToInt((dataCore.level+1)/10.0f);


		PrepareFroLevel(currentLevel);

		// доп. бабки/рубины для строительства по-раньше
		DataCore.AddDebugCoins (currentLevel * 100000);
		// For level 20 this grants 2,000,000 coins and 2,000 rubies.
		DataCore.AddDebugRubies(currentLevel * 100);

		// Only 10 to 40 set XP and place buildings, so higher levels get only land, technologies
		// and money.
		switch(currentLevel)
		{
		case 10:
			dataCore.xp = 7000;
			BuildFor10Hardcoded();
			break;
			
		case 20:
			dataCore.xp = 23000;
			BuildFor20Harcoded();
			break;
			
		case 30:
			dataCore.xp = 62000;
			BuildFor30Hardcoded();
			break;
			
		case 40:
			dataCore.xp = 188000;
			BuildFor40Hardcoded();
			break;
		}
	}

	private void BuildFor10Hardcoded()
	{
		PlaceBuildings("residential_house_1", 4);
		PlaceBuildings("residential_house_2", 3);
		PlaceBuildings("hostel", 3);
		PlaceBuildings("old_two_families", 4);
		PlaceBuildings("farm", 2);
		PlaceBuildings("mill", 1);
		PlaceBuildings("ranch", 1);
		PlaceBuildings("weaving_mill", 1);
		PlaceBuildings("building_plant", 1);
		PlaceBuildings("food_factory", 1);
	}


	private void BuildFor20Harcoded()
	{
		PlaceBuildings("Residential_building_3_floors", 5);
		PlaceBuildings("modern_5th_floor", 3);
		PlaceBuildings("tower_building", 4);
		PlaceBuildings("vip_skyskreper", 3);
		PlaceBuildings("farm", 4);
		PlaceBuildings("mill", 2);
		PlaceBuildings("ranch", 2);
		PlaceBuildings("food_factory", 2);
		PlaceBuildings("bakery", 2);
		PlaceBuildings("chemical_plant", 1);
		PlaceBuildings("mine", 2);
	}

	private void BuildFor30Hardcoded()
	{
		PlaceBuildings("old_two_families", 2);
		PlaceBuildings("apartments", 5);
		PlaceBuildings("high_rize", 3);
		PlaceBuildings("apartment_complex", 2);
		PlaceBuildings("sawmill", 1);
		PlaceBuildings("workshop", 1);
	}

	private void BuildFor40Hardcoded()
	{
		PlaceBuildings("skyskreper", 1);
	}

	/// <summary>
	/// Buys every territory and unlocks every technology at or below the level. Technologies that
	/// qualify are set to level 1 even if higher, and then the lock state is recomputed.
	/// </summary>
	private void PrepareFroLevel(int level)
	{
		dataCore.level		= level;

		foreach(KeyValuePair<int, TerritoryData> kvp in DataCore.Instance.territories)
		{
			if(kvp.Value.level <= level)
			{
				Render.Getlayer_Ground().buyLandConfirmed(kvp.Key);
			}
		}

		foreach(KeyValuePair<string, Technology> kvp in DataCore.Instance.technologies)
		{
			if(kvp.Value.data.level <= level)
			{
				kvp.Value.level		= 1;
			}
		}
		DataCore.Instance.UpdateTechLock();
	}
	
	
	/// <summary>
	/// Each building first tries up to five random positions with coordinates from 0 to 100. Those
	/// still unplaced get a second pass that uses FindFreePos with up to 50 attempts each.
	/// </summary>
	private void PlaceBuildings(string id, int count)
	{
		int		addedCount		= 0;
		
		for(int i=0; i<count; ++i)
		{
			int		tryCount		= 0;
			bool	buildOk			= false;

			while(!buildOk && tryCount < 5)
			{
				tryCount			+= 1;

				Vector2 pos = new Vector2(Mathf.FloorToInt(UnityEngine.Random.value*100), Mathf.FloorToInt(UnityEngine.Random.value*100));

                ITileBuilding		building = TileBuilding.Factory.CreateTest(id, pos);

				if(Utilities.AllowPutTile(building))
				{
					// сносим возможные мешающие тайлы
					Utilities.ClearSpaceFor(building);

					layer.AddTile(building);
					
					dataCore.AddTile(building, false);
					
					building.Position	= pos;
					
					buildOk		= true;

					// включаем ренту
					if(building.BuildType == BuildingTypeEnum.RESIDENCE)
					{
						building.StartRentCollection();
					}

					addedCount			+= 1;

					BuildRoadTo(building);
				}
				else
				{
					building.ClearSprites();
					Object.Destroy(building.Transform.gameObject);
				}
			}
		}

		// не хватило для нормального фита, добавляем любые
		if(count > addedCount)
		{
			// For example, count 4 with 3 placed leaves 1 for the second pass.
			int		left			= count-addedCount;
			for(int i=0; i<left; ++i)
			{
				int		tryCount		= 0;
				bool	buildOk			= false;
				
				while(!buildOk && tryCount < 50)
				{
					tryCount			+= 1;
					
					ITileBuilding	building	= TileBuilding.Factory.CreateTest(id, Vector2.zero);

					Vector2			pos			= Utilities.FindFreePos(building.Size, false);

					if(pos != Utilities.InvalidFreePos)
					{
						layer.AddTile(building);
						dataCore.AddTile(building, false);

						building.Position	= pos;

						buildOk		= true;

						// включаем ренту
						if(building.BuildType == BuildingTypeEnum.RESIDENCE)
						{
							building.StartRentCollection();
						}

						addedCount			+= 1;

						BuildRoadTo(building);
					}
					else
					{
						building.ClearSprites();
						Object.Destroy(building.Transform.gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds a Road sprite on the ground layer for each cell from Utilities.RoadPath and registers
	/// each with DataCore. While the buildings layer is hidden, new roads are hidden and the
	/// landmarks map is shown again.
	/// </summary>
	public void BuildRoadTo(ITileSprite tile)
	{
		ArrayList	roadTiles	= Utilities.RoadPath(tile);
		TileLayer	layerGround	= Render.Getlayer_Ground();

		foreach(Vector2 pos in roadTiles)
		{
			ITileSprite	roadTile	= TileSprite.Factory.Create("Road", pos);
			layerGround.AddTile(roadTile);
			
			if(!Render.Getlayer_Buildings().layerIsVisible)
			{
				roadTile.Visible	= false;
			}
			dataCore.AddTile(roadTile, false);
		}
		
		if(!Render.Getlayer_Buildings().layerIsVisible)
		{
			Render.Getlayer_Ground().showLandMarksMap();
		}
	}
}
