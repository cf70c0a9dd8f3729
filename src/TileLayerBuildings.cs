/*
 * Holds the building tiles of the map, presents them as buildings, and passes each building's
 * position and rotation events on to its own listeners. AddTile and RemoveTile attach and detach
 * these handlers and mark the cached layout hash stale, and buildingLayoutHash rebuilds it on the
 * next read. InitialFillLayer adds quest buildings from the data core after the base fill. The
 * layer also writes ecology and happiness totals into DataCore, collects garbage and flowers from
 * service tiles, and ranks broken buildings by repair cost, while two nested predicate classes
 * filter tiles by what they can produce or by how long they have stood idle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ALNOMEX;

public class TileLayerBuildings : TileLayer
{
	private const string FIRST_BUILDING_TILE_NAME	= "first hut";
	private const string SECOND_BUILDING_TILE_NAME	= "hut";
	private const string INITIAL_DECOR_TILE_NAME	= "monument_bathyscaphe";
	//--------------------------------------------------------------------------------------------

	public event Action<ITileBuilding> Added;
	public event Action<ITileBuilding> Removed;
	public event Action<ITileBuilding> PositionChanged;
	public event Action<ITileBuilding> RotationChanged;

	#region hash support

	/// <summary>
	/// Marked false by AddTile, RemoveTile and every building change handler, so buildingLayoutHash
	/// recomputes lazily instead of on each change.
	/// </summary>
	private bool mBuildingLayoutHashIsUpToDate;
	private uint mBuildingLayoutHash;

	#endregion
	//--------------------------------------------------------------------------------------------
	protected TileLayerBuildings(Vector2 Position) : base(Position, DataCore.Layer.BUILDINGS) { }
	/// <summary>
	/// Casts each base tile to ITileBuilding as it is enumerated, so a tile of another type throws
	/// InvalidCastException only when iteration reaches it.
	/// </summary>
	public new IEnumerable<ITileBuilding> AllTiles { get { return System.Linq.Enumerable.Cast<ITileBuilding>(base.AllTiles); } }
	
	public override void Resume()
	{
		base.Resume ();
		foreach( ITileSprite tile in AllTiles )
		{
			((ITileBuilding)tile).ResumeAfterGamePause ();
		}
	}

	#region public functions
	public override void InitialFillLayer (Vector2 StartPos)
	{
		base.InitialFillLayer (StartPos);

		foreach (KeyValuePair<string, QuestBuildingData> kvp in dataCore.hiddenBuildData)
		{
			// A tile already carrying the quest building's name is reused and only moved to the
			// stored position; otherwise a new one is built and registered.
			ITileBuilding building = FindLastTile<ITileBuilding>(tile => tile.Name == kvp.Value.buildName);
			ITileBuilding building_tmp = null;
			if (building == null)
			{
				// Special buildings come from their own factory, which takes no BuildingData.
				if (TileSpecialBuilding.IsSpecial(kvp.Value.buildName))
				{
					building_tmp = TileSpecialBuilding.Factory.Create(kvp.Value.buildName, new Vector2(kvp.Value.positionX, kvp.Value.positionY));
				}
				else
				{
					string BuildingName = kvp.Value.buildName;
					BuildingData BuildData = BuildingData.ObjectByName(BuildingName);
					building_tmp = TileBuilding.Factory.Create(BuildingName, new Vector2(kvp.Value.positionX, kvp.Value.positionY), BuildData);
				}
				
				// The tile is post-loaded and tagged with its quest key before AddTile, so the
				// Added event already carries a tagged quest building.
				building_tmp.PostLoad ();
				building_tmp.AsQuestBuilding(kvp.Key);

				AddTile(building_tmp);

				dataCore.AddTile(building_tmp, true);
			}
			else
			{
				building_tmp = building;
				building_tmp.Position = new Vector2(kvp.Value.positionX, kvp.Value.positionY);
			}
		}

		// The indexer's second argument is the default when the key is missing, and the flag is
		// set before the custom fill, so later calls skip that fill.
		if (!SceneControl.Instance.genericConfig["TileLayerBuildings::InitialFillLayerOccur", false])
		{
			SceneControl.Instance.genericConfig["TileLayerBuildings::InitialFillLayerOccur"] = true;
			new ConfigCustomModel.InitialTilesFill("ConfigCustom");
		}
	}

	public bool allLoaded
	{
		get
		{
			bool all_loaded = true;
			// Stops at the first unloaded tile and returns true for an empty layer.
			foreach( TileBuilding tile in AllTiles )
			{
				if (!tile.loaded)
				{
					all_loaded = false;
					break;
				}
			}

			return all_loaded;
		}
	}

	public GUIWndGarbageCollect CollectGarbage( ITileSprite destTile, bool bAuto = false )
	{
		// Acts only on service tiles flagged as garbage, and only while the windows controller is
		// free; in every other case it returns null.
		if( destTile.BuildType == BuildingTypeEnum.SERVICE && 
		   destTile.IsGarbage && WindowsController.Instance.isWindowsControllerFree() )
		{
			// Below tutorial step 70, a player without enough coins gets no window at all (coins
			// 40 against EarnSilverBuilding 50 returns null); otherwise step 70 starts with the
			// camera and an arrow on this tile.
			if( Tutorial.step < 70 )
			{
				if( dataCore.coins < destTile.BuildData.EarnSilverBuilding )
					return null;
				
				DataCore.tutorialFinished = false;
				
				SceneControl.Instance.tutorial.StartTutorial( 70 );
				SceneControl.Instance.MoveCamToPosition(new Vector2( destTile.Transform.position.x, destTile.Transform.position.y ));
				
				Render.Instance.MakeArrowForTile((TileBuilding)destTile);                 

				Log.Trace("tutorial echology #########################################################");
			}

			// Phones load the prefab with the "_phone" suffix.
			GameObject     getResourcesWindow   = GameObject.Instantiate(CGResourceLoader.Load("GUIWndGarbageCollect" + (Utilities.isDevicePhone() ? "_phone" : String.Empty))) as GameObject;
			GUIWndGarbageCollect getResourcesWindowScript = getResourcesWindow.GetComponent<GUIWndGarbageCollect>();

			getResourcesWindowScript.SetData( destTile );
			// In auto mode the window buys at once and the method returns null; otherwise the
			// caller receives the window script.
			if( bAuto )
			{
				getResourcesWindowScript.Buy();
			}else
			{
				return getResourcesWindowScript;
			}


		}
		return null;
	}

	public void RecalcEco()
	{
		int eco = 0;
		// Adds ecology from every finished non-service building that lies in no territory, or
		// whose first containing territory in the loop is purchased. A building in unpurchased A
		// and purchased B is skipped at A, counted at B, and the loop breaks; one only inside
		// unpurchased territories adds nothing.
		foreach( TileBuilding tile in this.AllTiles )
		{
			if (tile.BuildType != BuildingTypeEnum.SERVICE  && !tile.IsConstructingNotFinished) 
			{
				bool free = true;
				 
				foreach( KeyValuePair<int, TerritoryData> item in DataCore.Instance.territories) 
				{
					if (!item.Value.isConsistRect(new Rect(tile.Position.x, tile.Position.y, tile.Size.x, tile.Size.y)))
						continue;

					free = false;
					if (!item.Value.purchased)
						continue;

					eco += tile.GetEcology();
					break;
				}
				
				if (free)
					eco += tile.GetEcology();
			}
			
		}

		DataCore.Instance.ecology = eco;
	}

	public void RecalcHappiness()
	{
		// Happiness is computed by Analytics and stored in DataCore.
		DataCore.Instance.happiness = Analytics.CalcHappiness ();;
	}



	public void CollectFlower( ITileSprite destTile )
	{
		// The flower pays its coins before it is destroyed, and then the analytics, quest and
		// gem-spawn hooks run.
		if (destTile.BuildType == BuildingTypeEnum.SERVICE && destTile.IsFlower)
		{
			var b = destTile as ITileBuilding;

			AudioManager.PlaySound( AudioManager.SoundID.FLOWERS_COLLECT );
			b.DoCollectCoins(destTile.BuildData.EarnSilverBuilding);

			ParticlesEffect.StartEffect( destTile.Transform.position, EffectsManager.EffectTypes.CollectFlower );


			b.Destroy();
			Analytics.FlowerCollect();
			DataCore.questCore.CollectFlower();
			this.dataCore.TrySpawnGemStone(GemsData.GemSpawnEvents.CollectFlower);
		}
	}

	/// <summary>
	/// Returns the broken building whose missing items cost the most real money; ties keep the
	/// first found, and null means nothing is broken.
	/// </summary>
	public ITileBuilding FindMostExpensiveBrokenBuilding()
	{
		ITileBuilding result = null;
		
		foreach (var item in this.AllTiles)
		{
			var b = (ITileBuilding)item;

			if (b.ActiveBreakdown == null)
				continue;

			if (result == null || b.ActiveBreakdown.InsufficientItemsCostRealMoney > result.ActiveBreakdown.InsufficientItemsCostRealMoney)
			{
				result = b;
			}
		}

		return result;
	}

	public ITileBuilding FindCheapestBrokenBuilding()
	{
		ITileBuilding result = null;

		// Stays true only when every broken building already has enough tools.
		bool all_doable_breakdowns_is_not_cheap = true;
		
		foreach (var item in this.AllTiles)
		{
			var b = item as ITileBuilding;

			if (b != null && b.ActiveBreakdown != null && !b.ActiveBreakdown.EnoughTools())
			{
				all_doable_breakdowns_is_not_cheap = false;
				break;
			}
		}
		foreach (var item in this.AllTiles)
		{
			var b = item as ITileBuilding;

			// A broken "quest_house23" is returned at once, ahead of any cost ranking.
			if (b != null && b.ActiveBreakdown != null && item.Name == "quest_house23" )
			{
				return b;
			}
			if (b != null && b.ActiveBreakdown != null)
			{
				// The first broken building is always taken; a later one replaces it only if
				// strictly cheaper and either lacking tools or all have tools. Example: A costs 5
				// without tools, B costs 3 with tools, so the flag is false and B is rejected,
				// leaving A.
				if (result == null || (b.ActiveBreakdown.InsufficientItemsCostRealMoney < result.ActiveBreakdown.InsufficientItemsCostRealMoney 
				    && (!b.ActiveBreakdown.EnoughTools() || all_doable_breakdowns_is_not_cheap)))
				{
					result = b;
				}
			}
		}
		
		return result;
	}
	#endregion
	//--------------------------------------------------------------------------------------------
	#region public overrides

	public override void AddTile( ITileSprite tile )
	{
		base.AddTile (tile);

		// A tile that is not an ITileBuilding throws here, after the base layer has already stored
		// it.
		ITileBuilding building = (ITileBuilding)tile;

		// Detached again in RemoveTile so removed buildings no longer reach this layer's events or
		// hash flag.
		building.PositionChanged		+= building_PositionChanged;
		building.RotationChanged		+= building_RotationChanged;
		building.BuildStateChanged		+= building_BuildStateChanged;


		Added.Fire( building );

		mBuildingLayoutHashIsUpToDate = false;

	}

	public override void RemoveTile( ITileSprite tile )
	{

		ITileBuilding building = (ITileBuilding)tile;

		// Handlers are detached before base removal, mirroring AddTile's order.
		building.PositionChanged		-= building_PositionChanged;
		building.RotationChanged		-= building_RotationChanged;
		building.BuildStateChanged		-= building_BuildStateChanged;

		base.RemoveTile (tile);

		Removed.Fire( building );

		mBuildingLayoutHashIsUpToDate = false;

	}
	#endregion
	//--------------------------------------------------------------------------------------------

	#region private methods

	private void building_PositionChanged(ITileBuilding building)
	{
		mBuildingLayoutHashIsUpToDate = false;
		PositionChanged.Fire( building );
	}

	private void building_RotationChanged(ITileBuilding building)
	{
		mBuildingLayoutHashIsUpToDate = false;
		RotationChanged.Fire( building );
	}

	/// <summary>
	/// Build state is part of the hash, so its change marks it stale too.
	/// </summary>
	private void building_BuildStateChanged(ITileBuilding obj)
	{
		mBuildingLayoutHashIsUpToDate = false;
	}
	#endregion

	#region Layout hash support

	public uint buildingLayoutHash
	{
		get 
		{
			if( !mBuildingLayoutHashIsUpToDate )
			{
				mBuildingLayoutHash = CalcBuildingLayoutHash();
				mBuildingLayoutHashIsUpToDate = true;
			}

			return mBuildingLayoutHash;
		}
	}

	private UInt32 CalcBuildingLayoutHash()
	{
		UInt32 result = 0;

		foreach( ITileBuilding building in AllTiles )
		{
			// Since + binds tighter than ^, this is x ^ (rotl(y,16) + state + 256 if rotated);
			// position is truncated to whole numbers. For x=3, y=2, not rotated: 3 ^ (131072 +
			// state).
			UInt32 buildingHash = 
				((UInt32)building.Position.x) ^ BinaryUtils.RotateLeft((UInt32)building.Position.y, 16) + 
					(UInt32)building.BuildState +
					(building.Rotated ? BinaryUtils.RotateLeft((UInt32)1, 8) : 0);

			result ^= buildingHash;

			// Rotating after each XOR makes the hash depend on tile order, not only on the set of
			// buildings.
			result = BinaryUtils.RotateLeft(result, 1);
		}
		return result;
	}

	#endregion


    internal void Update()
    {
        
    }

    /// <summary>
    /// Predicate accepts a building with at least one production that passes every check whose flag
    /// bit is clear; a set bit skips that check, so the default TechAvailable skips the tech check.
    /// </summary>
    public class ProductionCanProduse
    {
        public ProductionCanProduse(ProductionFlags flags = ProductionFlags.TechAvailable)
        {
            mFlags = flags;
        }

        public ProductionCanProduse(string productName, ProductionFlags flags = ProductionFlags.TechAvailable) : this(flags)
        {
            mProductName = productName;
        }
        //------------------------------------------------------------

        [Flags]
        public enum ProductionFlags
        {
            None = 0,
            IsResource = 1 << 0,
            TechAvailable = 1 << 1,
            StorageComponentsAvailable = 1 << 2
        }
        //------------------------------------------------------------

        ProductionFlags mFlags;
        string mProductName;

        public bool Predicate(ITileSprite s)
        {
            var building = s as ITileBuilding;
            if (building == null)
                return false;

            // With a product name set, only buildings offering that product can pass.
            if (mProductName != null && !building.BuildData.Productions.Contains(mProductName))
                return false;

            foreach (var item in building.BuildData.Productions)
            {
                if((mFlags & ProductionFlags.IsResource) == 0 &&
                    DataCore.Instance.GetProductComponentsCount(item) < 1)
                {
                    Log.Write("ProductionCanProduse", "{0} product {1} contains < 1 component.", building.Name, item);
                    continue;
                }

                if ((mFlags & ProductionFlags.TechAvailable) == 0 &&
                    !DataCore.Instance.CanProduseProductByTech(item))
                {
                    Log.Write("ProductionCanProduse", "{0} product {1} technolojy restriction.", building.Name, item);
                    continue;
                }

                if ((mFlags & ProductionFlags.StorageComponentsAvailable) == 0 &&
                    DataCore.Instance.CanProduseProduct(item))
                {
                    Log.Write("ProductionCanProduse", "{0} product {1} storage do not contains components.", building.Name, item);
                    continue;
                }

                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Predicate accepts idle production buildings: not broken, able to make a product, not
    /// awaiting collection or upgrading, not constructing or producing, and last started before the
    /// given time.
    /// </summary>
    public class UnusedProductionBuilding
    {
        public UnusedProductionBuilding(DateTime lowestTime)
        {
            _lowestTime = lowestTime;
        }
        //-----------------------------------------------------------

        DateTime _lowestTime;


        public bool Predicate(ITileSprite s)
        {
            var building = s as ITileBuilding;
            if (building == null)
                return false;

            if (building.BuildType != BuildingTypeEnum.PRODUCTION)
                return false;

            if (building.IsProductionBroken)
            {
                Log.Write("UnusedProductionBuilding", "{0} is broken.", building.Name);
                return false;
            }

            if (!building.IsProductionBuildingCanMakeProduct)
            {
                Log.Write("UnusedProductionBuilding", "{0} IsProductReadyAndWait.", building.Name);
                return false;
            }

            if (building.IsWaitingForProductCollect)
            {
                Log.Write("UnusedProductionBuilding", "{0} IsWaitingForProductCollect.", building.Name);
                return false;
            }

            if (building.IsUpgrading)
            {
                Log.Write("UnusedProductionBuilding", "{0} IsUpgrading.", building.Name);
                return false;
            }


            switch (building.BuildState)
            {
                case BuildingState.CONSTRUCTING:
				case BuildingState.CONSTRUCTING_COMPLETE:
                case BuildingState.PRODUCTION:
                    {
                        Log.Write("UnusedProductionBuilding", "{0} CONSTRUCTING, CONSTRUCTING_COMPLETE or PRODUCTION", building.Name);
                        return false;
                    }
            }

            DateTime lastProductionStartTime = building.LastProductionStartTime;

            // A default start time means the building never produced, which counts as unused.
            if (lastProductionStartTime == default(DateTime))
                return true;

            if (lastProductionStartTime < _lowestTime)
                return true;

            Log.Write("UnusedProductionBuilding", "{0} last use of building is {1} this is after {2}", building.Name, lastProductionStartTime, _lowestTime);

            return false;
        }
    }


	/// <summary>
	/// Only way to create the layer, since its constructor is protected.
	/// </summary>
	public static class Factory
	{
		//--------------------------------------------------------------------------------------------
		internal static TileLayerBuildings Construct( Vector2 LayerPosition )
		{
			return new TileLayerBuildings(LayerPosition);
		}
	}
}
