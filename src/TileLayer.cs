/*
 * Holds the tiles of one map layer under a shared root transform. It saves them, loads them across
 * frames, tracks the selection, resolves touches to tiles and runs a few actions that change
 * buildings. Factory.FromReader reads the header, builds the subclass, steps LoadInternal one
 * frame at a time and then calls PostLoad. Tiles join through AddTile, which links each one to the
 * layer and parents it. The selectedTile and rememberedSelectedTile fields feed the touch routines
 * so that a tile selected a moment ago wins overlaps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALNOMEX;
using UnityEngine;

public abstract class TileLayer
{
    public DataCore.Layer LayerType
    {
        get
        {
            return this.layerType;
        }
    }

    public string FriendlyName
    {
        get
        {
            return this.friendlyName;
        }
    }

    public TileLayer.ETileSelectionMode TileSelectionMode
    {
        get
        {
            return this.tileSelectionMode;
        }
        set
        {
            this.tileSelectionMode = value;
        }
    }

    /// <summary>
    /// Loading reads the tiles of the humans, air and pickups layers to keep the stream aligned,
    /// then destroys their objects.
    /// </summary>
    private bool skipLoadSaveTiles
    {
        get
        {
            return this.LayerType == DataCore.Layer.HUMANS || this.LayerType == DataCore.Layer.AIR ||
                   this.LayerType == DataCore.Layer.PICKUPS;
        }
    }

    /// <summary>
    /// Writes the type, the position and a fence, then the tile count, then each tile followed by a
    /// fence. Factory.FromReader and LoadInternal read these back in the same order, so both sides
    /// must change together.
    /// </summary>
    public virtual bool Save(IStateWriteFlow flow)
    {
        BinaryWriter writer = flow.writer;
        writer.Write((int) this.layerType);
        writer.WriteVector3(this.transform.position);
        writer.WriteFence();
        writer.Write(this.listTiles.Count);
        foreach (ITileSprite tileSprite in this.listTiles)
        {
            tileSprite.Save(flow);
            writer.WriteFence();
        }

        return true;
    }

    public void SortTilesFromWorldPosition(Vector2 worldPos)
    {
        TileLayer.SortTilesFromWorldPosition(this.listTiles, worldPos);
    }

    /// <summary>
    /// Sorts nearest-first by squared distance in game-map space. Squared distance gives the same
    /// order as real distance without a square root. Ties compare as 0, and List.Sort is unstable,
    /// so tied tiles can end up in any order.
    /// </summary>
    private static void SortTilesFromWorldPosition(List<ITileSprite> tiles, Vector2 worldPos)
    {
        Vector2 mapPos = AqGameMap.WorldToGameMap(worldPos);
        tiles.Sort(delegate(ITileSprite x, ITileSprite y)
        {
            float xSqrDistance = (x.Position - mapPos).sqrMagnitude;
            float ySqrDistance = (y.Position - mapPos).sqrMagnitude;
            return (xSqrDistance < ySqrDistance) ? -1 : ((xSqrDistance > ySqrDistance) ? 1 : 0);
        });
    }

    /// <summary>
    /// Reads the tile count and then each tile. A frame is yielded when i is 0, 100, 200 and so on.
    /// A tile is dropped when the layer skips its tiles, when a building is still preparing, or
    /// when a building id was already seen. Off-map buildings are set aside and placed again after
    /// the loop.
    /// </summary>
    private IEnumerable LoadInternal(IStateLoadContext context)
    {
        StartupLogger.Log("TileLayer.LoadInternal start " + this.LayerType, new object[0]);
        BinaryReader Reader = context.reader;
        bool bSkipAddTiles = this.skipLoadSaveTiles;
        int cnt = Reader.ReadInt32();
        List<ITileBuilding> outBuilding = null;
        HashSet<string> guids = new HashSet<string>();
        StartupLogger.Log("TileLayer.LoadInternal cnt={0}", new object[]
        {
            cnt
        });
        for (int i = 0; i < cnt; i++)
        {
            ITileSprite ts = TileSprite.Factory.FromReader(context);
            if (i % 100 == 0)
            {
                StartupLogger.Log("TileLayer.LoadInternal {0}/{1}", new object[]
                {
                    i + 1,
                    cnt
                });
                yield return new WaitForEndOfFrame();
            }

            // A fence follows every tile record, even one that parses to null. Reading it in both
            // branches keeps the reader aligned with the next record.
            if (ts == null)
            {
                Reader.ReadFence();
            }
            else
            {
                if (bSkipAddTiles)
                {
                    UnityEngine.Object.Destroy(ts.Transform.gameObject);
                }
                else
                {
                    ITileBuilding building = ts as ITileBuilding;
                    if (building != null && building.BuildState == BuildingState.PREPARING_BUILDING)
                    {
                        LogMonitor.ReportError(
                            string.Format("Warning: building {0} in BuildingState.PREPARING_BUILDING - skipped",
                                building.Name), true, null);
                        ts.Destroy();
                    }
                    else if (building != null && guids.Contains(building.id))
                    {
                        LogMonitor.ReportError(
                            string.Format("Warning: building {0} GUID duplicate - skipped", building.Name), true, null);
                        ts.Destroy();
                    }
                    else
                    {
                        // Ground-service ids are not recorded, so several such buildings may share
                        // an id and all still load.
                        if (building != null && !building.IsGroundService())
                        {
                            guids.Add(building.id);
                        }

                        if (!Utilities.IsInsideOfMap(ts.Position))
                        {
                            if (building != null)
                            {
                                if (outBuilding == null)
                                {
                                    outBuilding = new List<ITileBuilding>();
                                }

                                outBuilding.Add(building);
                            }
                        }
                        else
                        {
                            this.AddTile(ts);
                            this.dataCore.AddTile(ts, true);
                        }
                    }
                }

                Reader.ReadFence();
            }
        }

        if (outBuilding != null)
        {
            // Placed in reverse reading order. A building with no free position is destroyed
            // instead of being added.
            for (int k = outBuilding.Count - 1; k >= 0; k--)
            {
                ITileBuilding tileBuilding = outBuilding[k];
                Vector2 freePos = Utilities.FindFreePos(tileBuilding.Size, false);
                if (freePos == Utilities.InvalidFreePos)
                {
                    UnityEngine.Object.Destroy(tileBuilding.Transform.gameObject);
                }
                else
                {
                    tileBuilding.Position = freePos;
                    this.AddTile(tileBuilding);
                    this.dataCore.AddTile(tileBuilding, true);
                }
            }
        }

        StartupLogger.Log("TileLayer.LoadInternal finished " + this.LayerType, new object[0]);
    }

    /// <summary>
    /// Runs after every tile has been loaded. The base version does nothing.
    /// </summary>
    protected virtual void PostLoad()
    {
    }

    public virtual void InitialFillLayer(Vector2 StartPos)
    {
        if (SceneControl.territoryEditMode)
        {
            Log.Error("fix this");
        }
    }

    public ITileSprite SelectedTile
    {
        get
        {
            return this.selectedTile;
        }
    }

    public SelectTileContext selectedTileContext { get; private set; }

    /// <summary>
    /// Selecting the current tile again does nothing. Clearing the selection stores the old tile in
    /// rememberedSelectedTile, so the next touch still prefers it once. The IsSelected flags always
    /// follow selectedTile.
    /// </summary>
    public void SelectTile(ITileSprite tile, SelectTileContext context = default(SelectTileContext))
    {
        if (this.selectedTile == tile)
        {
            return;
        }

        if (this.selectedTile != null)
        {
            this.selectedTile.IsSelected = false;
        }

        if (tile == null && this.selectedTile != null)
        {
            this.rememberedSelectedTile = this.selectedTile;
        }

        this.selectedTile = tile;
        this.selectedTileContext = context;
        if (this.selectedTile != null)
        {
            this.selectedTile.IsSelected = true;
        }
    }

    public virtual void Resume()
    {
    }

    private bool CheckTileExistSlow(ITileSprite tile)
    {
        return this.listTiles.Contains(tile);
    }

    /// <summary>
    /// Acts only on the first idle, unprotected production building in list order.
    /// </summary>
    public void BreakDownOneBuilding()
    {
        foreach (ITileSprite tileSprite in this.listTiles)
        {
            TileBuilding tileBuilding = tileSprite as TileBuilding;
            if (tileBuilding != null && tileBuilding.BuildType == BuildingTypeEnum.PRODUCTION &&
                !tileBuilding.BreakdownProtect && tileBuilding.BuildState == BuildingState.IDLE)
            {
                tileBuilding.BreakDown();
                break;
            }
        }
    }

    public void MakeOneBuildingUnhappy()
    {
        foreach (ITileSprite tileSprite in this.listTiles)
        {
            TileBuilding tileBuilding = tileSprite as TileBuilding;
            if (tileBuilding != null && tileBuilding.BuildType == BuildingTypeEnum.RESIDENCE &&
                tileBuilding.Happiness > 0f)
            {
                tileBuilding.Happiness = 0f;
                break;
            }
        }
    }

    /// <summary>
    /// TileLayer is not a MonoBehaviour, so the coroutine runs on SceneControl.
    /// </summary>
    public void AddGemToAnyBuildings()
    {
        SceneControl.Instance.StartCoroutine(this.AddGemsRoutine());
    }

    /// <summary>
    /// Handles each residence, production, decor or business tile. It fills every empty slot below
    /// BuildData.GemStonesSlots and waits one frame after each slot.
    /// </summary>
    private IEnumerator AddGemsRoutine()
    {
        foreach (ITileSprite tile in this.listTiles)
        {
            bool needContinue = true;
            switch (tile.BuildType)
            {
                case BuildingTypeEnum.RESIDENCE:
                case BuildingTypeEnum.PRODUCTION:
                case BuildingTypeEnum.DECOR:
                case BuildingTypeEnum.BUSINESS:
                    needContinue = false;
                    break;
            }

            if (needContinue)
            {
                continue;
            }

            TileBuilding tb = tile as TileBuilding;

            for (int i = 0; i < tb.BuildData.GemStonesSlots; i++)
            {
                // Stones whose AvailableBuildingType does not match are thrown away, and drawing
                // repeats until one matches.
                while (tb.gemStones[i] == null)
                {
                    GemStone stone = GemStone.GenerateRandomStone(1);
                    if (stone.AvailableBuildingType == tb.BuildType)
                    {
                        tb.gemStones[i] = stone;
                        stone.Activate(tb);
                    }
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Duplicates are ignored, found with a linear Contains. Position is assigned to itself so its
    /// setter runs again after reparenting.
    /// </summary>
    public virtual void AddTile(ITileSprite tile)
    {
        if (this.CheckTileExistSlow(tile))
        {
            return;
        }

        this.listTiles.Add(tile);
        tile.SetLayer(this);
        tile.Transform.parent = this.transform;
        tile.Position = tile.Position;
    }

    /// <summary>
    /// Only removes the tile from the list. The tile's parent and layer link stay as they were.
    /// </summary>
    public virtual void RemoveTile(ITileSprite tile)
    {
        this.listTiles.Remove(tile);
    }

    public int TilesCount
    {
        get
        {
            return this.listTiles.Count;
        }
    }

    /// <summary>
    /// The selected tile is left visible. ShowTiles makes no such exception and also tells each
    /// building's balloon whether the game is in play mode.
    /// </summary>
    public void HideTiles()
    {
        this.layerIsVisible = false;
        foreach (ITileSprite tileSprite in this.listTiles)
        {
            if (tileSprite != this.selectedTile)
            {
                tileSprite.Visible = false;
            }
        }
    }

    public void ShowTiles()
    {
        this.layerIsVisible = true;
        foreach (ITileSprite tileSprite in this.listTiles)
        {
            tileSprite.Visible = true;
            ITileBuilding tileBuilding = tileSprite as ITileBuilding;

            if (tileBuilding != null)
            {
                tileBuilding.baloon.Show(DataCore.Instance.currentMode == DataCore.Mode.PLAY);
            }
        }
    }

    /// <summary>
    /// Unless priorityByZOnly is set, a hit on the selected (or remembered) tile wins first, then a
    /// hit on the tile being placed. Otherwise every loaded tile that hits is collected and the
    /// choice goes to z order or to GetBestTileForTouch. The remembered tile is cleared on every
    /// call, so it gets one chance only.
    /// </summary>
    public ITileSprite TouchedTileGon(bool priorityByZOnly)
    {
        Vector2 touchPos = SceneControl.Instance.touchPosUV;

        ITileSprite preferredTile = this.selectedTile ?? rememberedSelectedTile;
        rememberedSelectedTile = null;

        if (!priorityByZOnly)
        {
            if (preferredTile != null && preferredTile.HitTest(touchPos))
            {
                return preferredTile;
            }

            // The cast gives null outside the new-build state, so this check applies only while a
            // building is being placed.
            GameStateNewBuild gameStateNewBuild = GameState.active as GameStateNewBuild;
            if (gameStateNewBuild != null && gameStateNewBuild.SelectedTile.HitTest(touchPos))
            {
                return gameStateNewBuild.SelectedTile;
            }
        }

        List<ITileSprite> candidates = new List<ITileSprite>();
        foreach (ITileSprite tileSprite in this.listTiles)
        {
            TileBuilding tileBuilding = tileSprite as TileBuilding;
            if (tileBuilding != null && !tileBuilding.loaded)
            {
                continue;
            }

            if (tileSprite.HitTest(touchPos))
            {
                if (!candidates.Contains(tileSprite))
                {
                    candidates.Add(tileSprite);
                }
            }
        }

        if (priorityByZOnly && candidates.Count > 0)
        {
            candidates.Sort((ITileSprite x, ITileSprite y) =>
                Math.Sign(x.Transform.position.z - y.Transform.position.z));
            return candidates[0];
        }

        return this.GetBestTileForTouch(candidates);
    }

    /// <summary>
    /// A selected tile among the candidates wins. Otherwise candidates are sorted by z and scored,
    /// and only a strictly higher score replaces the current best, so ties go to the lowest z.
    /// Example: a residence in RENT_COLLECTION_COMPLETE with a visible balloon scores 4 + 1 = 5.
    /// That beats a non-building tile at 1 and an idle building at 0.
    /// </summary>
    private ITileSprite GetBestTileForTouch(List<ITileSprite> candidates)
    {
        if (candidates.IsNullOrEmpty())
        {
            return null;
        }

        if (candidates.Count == 1)
        {
            return candidates[0];
        }

        if (this.selectedTile != null && candidates.Contains(this.selectedTile))
        {
            return this.selectedTile;
        }

        candidates.Sort((ITileSprite x, ITileSprite y) =>
            Math.Sign(x.Transform.position.z - y.Transform.position.z));
        Converter<ITileSprite, float> userPriority = delegate(ITileSprite tile)
        {
            TileBuilding building = tile as TileBuilding;
            if (building != null)
            {
                int index = 0;

                // A level-above-0 tile with isRubieFarm set scores 6 whatever its state.
                if (building.isRubieFarm && building.Level > 0)
                {
                    index = 6;
                }
                else
                {
                    switch (building.BuildState)
                    {
                        case BuildingState.PRODUCTION_COMPLETE:
                            // Finished production scores only while storage has room. Otherwise it
                            // stays at 0.
                            if (!DataCore.Instance.IsStorageFull()) index = 2;
                            break;
                        case BuildingState.HAPPINESS_PRODUCTION_COMPLETE:
                            index = 5;
                            break;
                        case BuildingState.RESEARCH_COMPLETE:
                            index = 3;
                            break;
                        case BuildingState.UPGRADING_COMPLETE:
                        case BuildingState.PRODUCTION_BREAKDOWN_COMPLETE:
                            index = 2;
                            break;
                        case BuildingState.RENT_COLLECTION_COMPLETE:
                            index = 4;
                            break;
                    }
                }

                if (building.baloon != null && building.baloon.isVisible)
                {
                    index++;
                }

                return index;
            }

            return 1;
        };
        ITileSprite bestTileSprite = candidates[0];
        foreach (ITileSprite tileSprite in candidates)
        {
            if (userPriority(bestTileSprite) < userPriority(tileSprite))
            {
                bestTileSprite = tileSprite;
            }
        }

        return bestTileSprite;
    }

    /// <summary>
    /// TSM_Outline uses HitTest, and priorityByZOnly matters only there. TSM_Base returns the first
    /// tile whose RectSimple contains the shifted map point, or a tile named in
    /// DontHideInLandmarkMode that is hit. It returns null when no tile matches.
    /// </summary>
    public ITileSprite TouchedTile(bool priorityByZOnly = false)
    {
        switch (this.tileSelectionMode)
        {
            case TileLayer.ETileSelectionMode.TSM_Outline:
                return this.TouchedTileGon(priorityByZOnly);
            case TileLayer.ETileSelectionMode.TSM_Base:
            {
                // Shifts the point by half a cell. A touch that maps to (3.6, 2.2) tests (4.1,
                // 2.7).
                Vector2 pos =
                    AqGameMap.WorldToGameMap(SceneControl.Instance.touchPosUV) + new Vector2(0.5f, 0.5f);
                using (List<ITileSprite>.Enumerator enumerator = this.listTiles.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ITileSprite tileSprite = enumerator.Current;
                        if (tileSprite.RectSimple.Contains(pos))
                        {
                            return tileSprite;
                        }

                        if (AqBuildingsManager.Instance.DontHideInLandmarkMode.Contains(tileSprite.Name))
                        {
                            if (tileSprite.HitTest(SceneControl.Instance.touchPosUV))
                            {
                                return tileSprite;
                            }
                        }
                    }

                    break;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The query is lazy. Cast&lt;T&gt; throws during enumeration if any tile is not a T.
    /// </summary>
    public IEnumerable<T> FindTiles<T>(Func<T, bool> filter) where T : ITileSprite
    {
        return this.listTiles.Cast<T>().Where(filter);
    }

    /// <summary>
    /// Each tile is cast to T before the predicate sees it, so a tile of another type throws. The
    /// first match in list order is returned.
    /// </summary>
    public T FindFirstTile<T>(Predicate<T> predicate) where T : ITileSprite
    {
        return (T) ((object) this.listTiles.FirstOrDefault((ITileSprite x) => predicate((T) x)));
    }

    public T FindLastTile<T>(Predicate<T> predicate) where T : ITileSprite
    {
        return (T) ((object) this.listTiles.LastOrDefault((ITileSprite x) => predicate((T) x)));
    }

    /// <summary>
    /// Returns the live list. Adding or removing tiles while it is being enumerated makes the
    /// enumeration throw.
    /// </summary>
    public IEnumerable<ITileSprite> AllTiles
    {
        get
        {
            return this.listTiles;
        }
    }

    public int AllTilesCount
    {
        get
        {
            return this.listTiles.Count;
        }
    }

    public ITileSprite GetTileAt(int index)
    {
        return this.listTiles[index];
    }

    /// <summary>
    /// Root object that AddTile parents every tile to. It is named NAME_PREFIX plus the layer's
    /// short name.
    /// </summary>
    public Transform transform;

    private List<ITileSprite> listTiles = new List<ITileSprite>();

    public bool layerIsVisible = true;

    protected string layerName = "Undefined";

    protected string friendlyName = "Undefined";

    protected TileLayer.ETileSelectionMode tileSelectionMode = TileLayer.ETileSelectionMode.TSM_Outline;

    protected ITileSprite selectedTile;

    /// <summary>
    /// The tile selected before the last deselection. The next TouchedTileGon call uses it up.
    /// </summary>
    private ITileSprite rememberedSelectedTile;

    public const string NAME_PREFIX = "L_";

    protected DataCore dataCore;

    protected DataCore.Layer layerType;

    protected TileLayer(Vector2 Position, DataCore.Layer LayerType)
    {
        this.layerType = LayerType;
        this.layerName = DataCore.LayerAttrs[this.layerType].ShortName;
        this.friendlyName = DataCore.LayerAttrs[this.layerType].FriendlyName;
        this.dataCore = DataCore.Instance;
        this.transform = new GameObject(TileLayer.NAME_PREFIX + this.layerName).transform;
        this.transform.position = Vector3.zero;
        Render.RegisterLayer(this);
    }

    public static class Factory
    {
        /// <summary>
        /// An unknown layer type gives null.
        /// </summary>
        public static TileLayer Construct(DataCore.Layer LayerType, Vector2 LayerPosition)
        {
            TileLayer result = null;
            switch (LayerType)
            {
                case DataCore.Layer.AIR:
                    result = TileLayerAir.Factory.Construct(LayerPosition);
                    break;
                case DataCore.Layer.BUILDINGS:
                    result = TileLayerBuildings.Factory.Construct(LayerPosition);
                    break;
                case DataCore.Layer.GROUND:
                    result = TileLayerGround.Factory.Construct(LayerPosition);
                    break;
                case DataCore.Layer.HUMANS:
                    result = TileLayerHumans.Factory.Construct(LayerPosition);
                    break;
                case DataCore.Layer.PICKUPS:
                    result = TileLayerPickups.Factory.Construct(LayerPosition);
                    break;
                default:
                    result = null;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Skips an extra string that only formats up to V2 contain. It yields a frame for each
        /// step of LoadInternal, then calls PostLoad. It never yields the layer, so callers must
        /// iterate it fully.
        /// </summary>
        public static IEnumerable FromReader(IStateLoadContext context)
        {
            TileLayer res = null;
            BinaryReader Reader = context.reader;
            DataCore.Layer LayerType = (DataCore.Layer) Reader.ReadInt32();
            StartupLogger.Log("TileLayer.Factory.FromReader LayerType=" + LayerType, new object[0]);
            if (context.format <= SerializationFormat.V2)
            {
                Reader.ReadString();
            }

            Vector3 LayerPosition = Reader.ReadVector3();
            Reader.ReadFence();
            res = TileLayer.Factory.Construct(LayerType, LayerPosition);
            foreach (object obj in res.LoadInternal(context))
            {
                yield return new WaitForEndOfFrame();
            }

            res.PostLoad();
            yield break;
        }
    }

    /// <summary>
    /// TSM_Base tests tile rectangles in map space, and TSM_Outline uses each tile's HitTest.
    /// Layers start in TSM_Outline.
    /// </summary>
    public enum ETileSelectionMode
    {
        TSM_Base,
        TSM_Outline
    }
}
