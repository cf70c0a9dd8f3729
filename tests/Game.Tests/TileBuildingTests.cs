// Map buildings: placing through the layers, production, save and load.
// Needs first-commit files: TileLayer.cs, TileLayerBuildings.cs, Render.cs, Utilities.cs (AllowPutTile/ClearSpaceFor),
// AqGameMap.cs, TilePickup.cs, TileSpecialBuilding.cs, BuildingData.cs, ProductData.cs, UnityExtension.cs (fences),
// plus TileSprite/TileBuilding/TileData and DataCore.
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TileBuildingTests
{
    public TileBuildingTests()
    {
        EngineLoop.Reset();
        // Sprites come from the "Sprite" prefab: a blank tk2dSprite stands in for it.
        Resources.PrefabResolver = (path, type) =>
        {
            if (path != "Sprite") return null;
            var go = new GameObject("Sprite");
            go.AddComponent<tk2dSprite>();
            return go;
        };
        var dc = new DataCore();
        var buildings = new Hashtable
        {
            { "house", new Hashtable { { "Id", 10 }, { "Type", "RESIDENCE" }, { "ProductionTime", "60" } } },
            { "bakery", new Hashtable { { "Id", 11 }, { "Type", "PRODUCTION" }, { "Productions", new ArrayList { "bread" } } } },
            { "tower", new Hashtable { { "Id", 12 }, { "Type", "DECOR" }, { "Upgrades", new ArrayList { 0, 100, 200 } } } },
        };
        var products = new Hashtable { { "bread", new Hashtable { { "BuildingTime", "30" } } } };
        var plist = new Hashtable { { "Buildings", buildings }, { "Products", products } };
        dc.buildData = BuildingData.ParseBuildings(plist);
        dc.productData = ProductData.ParseProducts(plist);
        dc.mapInfo = new MapInfo(dc);
    }

    static TileLayerBuildings BuildingsLayer()
    {
        // As the game's start-up does (the rules class's InitializeGameplay): a fresh Render,
        // then Init, which sizes the layer list before any layer registers itself.
        if (Render.IsInitialized) Render.ShutdownInstance();
        Render.InitInstance();
        Render.Instance.Init();
        return (TileLayerBuildings)TileLayer.Factory.Construct(DataCore.Layer.BUILDINGS, Vector2.zero);
    }

    [Fact]
    public void PlacedBuildingOccupiesItsCellsAndBlocksAnother()
    {
        TileLayerBuildings layer = BuildingsLayer();
        // The house is placed the way the game does it: check the footprint with AllowPutTile, add
        // it to the buildings layer, then record it in DataCore with AddTile, whose cells
        // EmptyCell reads back.
        TileBuilding house = TileBuilding.Factory.Create("house", new Vector2(20, 30), DataCore.Instance.buildData["house"]);
        Assert.True(Utilities.AllowPutTile(house));
        layer.AddTile(house);
        DataCore.Instance.AddTile(house, true);

        // Cell (20,30) becomes occupied while its neighbour (21,30) stays free, so with this data
        // the house covers only its own cell.
        Assert.False(DataCore.Instance.EmptyCell(20, 30));
        Assert.True(DataCore.Instance.EmptyCell(21, 30));
        Assert.Contains(house, layer.AllTiles);

        // CreateTest builds a tower at the same cell without going through the layer. AllowPutTile
        // must refuse it there and allow it after it moves one cell along x.
        TileBuilding other = TileBuilding.Factory.CreateTest("tower", new Vector2(20, 30));
        Assert.False(Utilities.AllowPutTile(other));
        other.Position = new Vector2(21, 30);
        Assert.True(Utilities.AllowPutTile(other));
    }

    [Fact]
    public void FinishedProductionYieldsItsProduct()
    {
        TileLayerBuildings layer = BuildingsLayer();
        TileBuilding bakery = TileBuilding.Factory.Create("bakery", new Vector2(5, 5), DataCore.Instance.buildData["bakery"]);
        layer.AddTile(bakery);
        Assert.True(bakery.IsProductionBuildingCanMakeProduct);

        // The bakery's only production is "bread", whose BuildingTime is "30".
        bakery.StartProduction("bread");
        Assert.Equal(BuildingState.PRODUCTION, bakery.BuildState);
        // Time adds up across calls: 10 leaves the bakery in PRODUCTION, and 10 + 25 = 35 passes
        // 30, so the second call completes it.
        bakery.UpdateBuildProcess(10f);
        Assert.Equal(BuildingState.PRODUCTION, bakery.BuildState);
        bakery.UpdateBuildProcess(25f);
        Assert.Equal(BuildingState.PRODUCTION_COMPLETE, bakery.BuildState);
        Assert.True(bakery.IsWaitingForProductCollect);
        Assert.Equal("bread", bakery.ActiveProduct.Name);
        // A finished product shows up as a clickable balloon and is remembered in LastProductName.
        Assert.True(bakery.baloon.canClick);
        Assert.Equal("bread", bakery.LastProductName);
    }

    /// <summary>
    /// An in-memory IStateWriteFlow. Dispose does nothing, so the stream can still be read after
    /// saving.
    /// </summary>
    sealed class Flow : IStateWriteFlow
    {
        public readonly MemoryStream stream = new MemoryStream();
        public Flow() { writer = new BinaryWriter(stream); }
        public BinaryWriter writer { get; private set; }
        public IStateWriteStringMap stringMap { get { return null; } }
        public void Dispose() { }
    }

    /// <summary>
    /// Reads saved bytes back under the current binary save format, with the last save time set to
    /// now.
    /// </summary>
    sealed class Context : IStateLoadContext
    {
        public Context(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); actualData = data; }
        public System.DateTime lastSave { get { return System.DateTime.Now; } }
        public BinarySaveFormat format { get { return BinarySaveHeader.CurrentBinarySaveFormat; } }
        public BinaryReader reader { get; private set; }
        public byte[] actualData { get; private set; }
        public ISaveFileInfo info { get { return null; } }
        public IStateLoadStringMap stringMap { get { return null; } }
    }

    [Fact]
    public void SavedBuildingLoadsWithItsLevelAndState()
    {
        TileLayerBuildings layer = BuildingsLayer();
        // The tower has three Upgrades entries (0, 100, 200), so its MaxLevel is 2.
        TileBuilding tower = TileBuilding.Factory.Create("tower", new Vector2(40, 41), DataCore.Instance.buildData["tower"]);
        layer.AddTile(tower);
        tower.Level = 1;
        tower.Rotate();
        // For this tower, StartUpgrade goes straight to UPGRADING_COMPLETE. That state is saved
        // and must come back on load.
        tower.StartUpgrade();
        Assert.Equal(BuildingState.UPGRADING_COMPLETE, tower.BuildState);

        var flow = new Flow();
        Assert.True(tower.Save(flow));
        // Flush moves any bytes the writer still holds into the stream before ToArray copies it.
        flow.writer.Flush();

        // FromReader works out the sprite type from the data. The copy has to come back as a
        // TileBuilding with the same name, level, state, id, rotation and position.
        ITileSprite loaded = TileSprite.Factory.FromReader(new Context(flow.stream.ToArray()));
        var copy = Assert.IsType<TileBuilding>(loaded);
        Assert.Equal("tower", copy.Name);
        Assert.Equal(1, copy.Level);
        Assert.Equal(2, copy.MaxLevel);
        Assert.Equal(BuildingState.UPGRADING_COMPLETE, copy.BuildState);
        Assert.Equal(tower.id, copy.id);
        Assert.True(copy.Rotated);
        Assert.Equal(new Vector2(40, 41), copy.Position);
        Assert.True(copy.loaded);

        // Clicking the balloon on the loaded copy finishes the pending upgrade, taking the level
        // from 1 to 2.
        copy.BaloonClick_OpenBuilding();
        Assert.Equal(2, copy.Level);
    }
}
