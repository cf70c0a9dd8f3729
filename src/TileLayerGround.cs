/*
 * Manages the ground tile layer of a 100 by 100 map. It marks denied and for-sale cells in the
 * shared tilesFill array, paints a shadow texture over unpurchased territories, and draws fence
 * lines along their borders as one combined mesh. In territory edit mode the constructor instead
 * builds a colored mark sprite for each cell. Buying a territory reruns the sale marking, the
 * shadow and the fence building in that order, then refreshes buildings and quests. The layer also
 * lays temporary road tiles toward a building and prunes dead-end road cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

public class TileLayerGround : TileLayer
{
    public static class Factory
    {
        internal static TileLayerGround Construct(Vector2 LayerPosition)
        {
            return new TileLayerGround(LayerPosition);
        }
    }

    protected TileLayerGround(Vector2 Position)
    : base(Position, DataCore.Layer.GROUND)
    {
        // The grid is indexed [x, y]. clearRoadFrom empties and refills it before each pruning
        // pass.
        roadTiles = new ITileSprite[100, 100];

        landMarks = new List<tk2dSprite>(10000);
        // Setting capacity alone leaves Count at zero, and List indexer assignment beyond Count
        // throws. Adding 10000 null entries lets addMarkTile and delMarkTile write slot y * 100 +
        // x directly.
        landMarks.AddRange(new tk2dSprite[10000]);
        if (SceneControl.territoryEditMode)
        {
            // i % 100 gives x and i / 100 gives y, so i = 250 makes a hidden NONE mark at (50, 2).
            // SetLandMarksVisible then shows all of them.
            for (int i = 0; i < 10000; i++)
            {
                addMarkTile(i % 100, i / 100, GroundTileType.NONE, false);
            }
            SetLandMarksVisible(true);
        }
        else
        {
            // Init creates the texture that SetShadow paints into, and SetShadow is reached
            // through InitLandsForSale, so Init has to run first.
            LandShadowCtx.Init(transform);
            InitDeniedLands();
            InitLandsForSale();
        }
        // -1 means no territory is half-opened. MapCellIsHalfOpened treats any id of zero or below
        // the same way.
        halfOpenedTerritoryID = -1;
    }

    protected override void PostLoad()
    {
        base.PostLoad();
        // Fences are rebuilt after each load from the current territory data.
        BuildLandLimits();
    }

    public override void InitialFillLayer(Vector2 StartPos)
    {
        base.InitialFillLayer(StartPos);

        // первая отрисовка слоя окружения. заборы и тд. только для геймовского окружения
        if (SceneControl.Instance.genericConfig["TileLayerGround::InitialFillLayerOccur", false])
            return;

        // Once this shared flag is set, later InitialFillLayer calls return before building
        // fences. PostLoad still rebuilds them.
        SceneControl.Instance.genericConfig["TileLayerGround::InitialFillLayerOccur"] = true;
        BuildLandLimits();
    }

    private void InitDeniedLands()
    {
        foreach (TerritoryData td in DataCore.Instance.territories.Values)
        {
            // Territories with a negative id are denied land. Their cells get int.MaxValue, the
            // value IsDeniedLand and BuildLandLimits test for. A cell (x, y) sits at index y * 100
            // + x, so (7, 3) is 307.
            if (td.id < 0)
            {
                foreach (var loc in td.lands)
                {
                    var location = (int)loc.y * 100 + (int)loc.x;
                    dataCore.tilesFill[location] = int.MaxValue;
                }
            }
        }
    }

    private void InitLandsForSale()
    {
        foreach (TerritoryData territoryData in DataCore.Instance.territories.Values)
        {
            // Every cell of an unpurchased territory with id 0 or above gets the sale tile's build
            // id. Purchased territories are not touched, which is why buyLandConfirmed clears the
            // old marks first.
            if (territoryData.purchased == false && territoryData.id > -1)
            {
                foreach (Vector2 loc in territoryData.lands)
                {
                    int location = (int)loc.y * 100 + (int)loc.x;
                    dataCore.tilesFill[location] = dataCore.buildData[SALE_TILE_NAME].Id;
                }
            }
        }
        SetShadow();
    }
    
    
    public int halfOpenedTerritoryID { get; private set; }
    /// <summary>
    /// Also refreshes every territory banner and repaints the shadow, so the chosen territory's
    /// cells take the lighter half-opened tint.
    /// </summary>
    public void SetTerritoryHalfOpened(int terrID)
    {
        halfOpenedTerritoryID = terrID;
        TerritoryBannerVisuals.UpdateAllBanners();
        SetShadow();
    }

    public bool MapCellIsHalfOpened(Vector2dInt pos)
    {
        return MapCellIsHalfOpened(pos.x, pos.y);
    }

    public bool MapCellIsHalfOpened(int x, int y)
    {
        // Ids of zero or below, and ids missing from the territories dictionary, count as nothing
        // half-opened. This guard keeps the lookup below from missing.
        if(halfOpenedTerritoryID <= 0 || !DataCore.Instance.territories.ContainsKey(halfOpenedTerritoryID))
        {
            return false;
        }
        return DataCore.Instance.territories[halfOpenedTerritoryID].isConsist(x, y);
    }

    /// <summary>
    /// Every pixel is first reset to the transparent FreeCellColor, so territories purchased since
    /// the last call lose their shade. Each remaining unpurchased cell (x, y) maps to pixel (x, y):
    /// alpha 0.5 when closed, 0.25 when it belongs to halfOpenedTerritoryID.
    /// </summary>
    private void SetShadow()
    {
        LandShadowCtx.ClearTexture();
        foreach (TerritoryData territoryData in DataCore.Instance.territories.Values)
        {
            if (!territoryData.purchased && territoryData.id > -1)
            {
                foreach (Vector2 loc in territoryData.lands)
                {
                    LandShadowCtx.ShadowTexture.SetPixel((int)loc.x, (int)loc.y, territoryData.id == halfOpenedTerritoryID ? LandShadowCtx.HalfOpenedCellColor : LandShadowCtx.ClosedCellColor);
                }
            }
        }
        // Apply uploads the SetPixel changes. Without it the plane keeps showing the previous
        // shadow.
        LandShadowCtx.ShadowTexture.Apply();
    }

    class LandShadowContext
    {
        /// <summary>
        /// Alpha8 stores only alpha. The ARGB32 fallback also keeps the near-black color channels
        /// of the cell colors.
        /// </summary>
        static TextureFormat GetShadowTextureFormat()
        {
            if (!SystemInfo.SupportsTextureFormat(TextureFormat.Alpha8))
            {
                // Use a format that is definitely supported
                return TextureFormat.ARGB32;
            }
            else
            {
                if (Application.platform == RuntimePlatform.Android &&
                    SystemInfo.operatingSystem.Contains("API-23") &&
                    SystemInfo.graphicsDeviceName.Contains("Mali"))
                {
                    // Mali driver bug: crashes randomly with Alpha8 shadow/cookies
                    return TextureFormat.ARGB32;
                }
                else
                    return TextureFormat.Alpha8;
            }
        }

        public void Init(Transform parent)
        {
            // The texture and the plane are each created only when missing, so a second Init call
            // reuses them.
            if (ShadowTexture == null)
            {
                // The side is rounded up to a power of two. pow doubles from 1 through 64 to 128,
                // the first value not below 100, giving a 128 by 128 texture.
                int tileCount = Mathf.Max(100, 100);
                int pow = 1;
                while (pow < tileCount)
                    pow <<= 1;

                ShadowTexture = new Texture2D(pow, pow, GetShadowTextureFormat(), false);
            }

            if (PlaneGo == null)
            {
                PlaneGo = new GameObject("PlaneGo");
                var meshRenderer = PlaneGo.AddComponent<MeshRenderer>();
                PlaneGo.transform.parent = parent;
                PlaneGo.transform.localPosition = new Vector3(0f, 0f, -4.9f);
                PlaneGo.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                // The negative x scale mirrors the quad horizontally.
                PlaneGo.transform.localScale = new Vector3(-1f, 1f, 1f);
                Vector3[] OutPoints = new Vector3[4];
                // The four corners come from AqGameMap.GetBorderPoints around center (50, 50).
                // Their depth is then flattened to 0 so the quad lies flat in local space.
                AqGameMap.GetBorderPoints((Vector2dInt)new Vector2(50f, 50f), new Extent2dInt(50, 49, 50, 49), ref OutPoints);
                for (int index = 0; index < 4; ++index)
                    OutPoints[index].z = 0f;

                Mesh mesh = new Mesh();
                mesh.vertices = OutPoints;

                // Only the 100 by 100 corner of the texture is mapped. 100 / 128 = 0.78125, so the
                // UVs run from 0 to 0.78125 and the padding pixels never show.
                float tlSumHor = (float)100 / ShadowTexture.width;
                float tlSumVer = (float)100 / ShadowTexture.height;
                
                mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, tlSumVer), new Vector2(tlSumHor, tlSumVer), new Vector2(tlSumHor, 0f) };
                // Triangles 0-1-2 and 0-2-3 form the quad from the four corners in order.
                mesh.triangles = new int[6] { 0, 1, 2, 0, 2, 3 };
                mesh.RecalculateNormals();

                PlaneGo.AddComponent<MeshFilter>().mesh = mesh;

                // Unlit/Transparent blends by texture alpha, so free cells with alpha 0 leave the
                // ground visible.
                meshRenderer.material = new Material(Shader.Find("Unlit/Transparent"));
                meshRenderer.material.SetTexture("_MainTex", ShadowTexture);
            }
        }

        public void ClearTexture()
        {
            // Clears the padding beyond 100 as well. Nothing shows until ShadowTexture.Apply,
            // which SetShadow calls.
            for (int i = 0; i < ShadowTexture.width; i++)
            {
                for (int j = 0; j < ShadowTexture.height; j++)
                {
                    ShadowTexture.SetPixel(i, j, FreeCellColor);
                }
            }
        }

        public Texture2D ShadowTexture;
        public Color FreeCellColor = new Color(0f, 0f, 0f, 0f);
        public Color ClosedCellColor = new Color(0.01f, 0.01f, 0.01f, 0.5f);
        public Color HalfOpenedCellColor = new Color(0.01f, 0.01f, 0.01f, 0.25f);
        public GameObject PlaneGo;
    }

    /// <summary>
    /// Both predicates read the same y * 100 + x layout. A cell is for sale when it holds the sale
    /// tile's build id, and denied when it holds int.MaxValue.
    /// </summary>
    bool IsLandForSale(int x, int y)
    {
        return dataCore.tilesFill[x + y * 100] == dataCore.buildData[SALE_TILE_NAME].Id;
    }

    bool IsDeniedLand(int x, int y)
    {
        return dataCore.tilesFill[x + y * 100] == int.MaxValue;
    }

    /// <summary>
    /// Rebuilds every fence line from scratch. Begin makes sure the shared line mesh exists, each
    /// border segment is queued as a transformed copy, and End merges the queue into one mesh. The
    /// elapsed time is logged.
    /// </summary>
    public void BuildLandLimits()
    {
        float dtStart = Time.realtimeSinceStartup;

        AddFenceTile_Begin();

        // Build territories conquest map
        int[,] conquestMap = new int[100, 100];

        // conquestMap[x, y] holds the id of the unpurchased territory owning the cell, and 0
        // elsewhere, including purchased land. If two territories list one cell, the later one in
        // dictionary order wins.
        foreach (var pair in DataCore.Instance.territories)
        {
            TerritoryData territory = pair.Value;
            if (!territory.purchased)
            {
                foreach (Vector2 pos in territory.lands)
                    conquestMap[(int)pos.x, (int)pos.y] = territory.id;
            }
        }


        // Rect.Contains excludes its max edge, so neighbour positions with x or y of 99 or above,
        // or below 0, are skipped.
        Rect mapRect = new Rect(0, 0, 99, 99);

        // The scan covers x and y from 0 to 98. Denied cells (int.MaxValue) are never used as
        // starting points.
        for (int y = 0; y < 99; ++y)
        {
            for (int x = 0; x < 99; ++x)
            {
                bool bFill = DataCore.Instance.tilesFill[y * 100 + x] < int.MaxValue;
                if (!bFill) continue;

                foreach (var test in FencesContext.LinesTest)
                {
                    Vector2 testPos = new Vector2(x + test.dx, y + test.dy);

                    if (!mapRect.Contains(testPos))
                        continue;

                    int testX = (int)testPos.x;
                    int testY = (int)testPos.y;
                    int test_conqest = conquestMap[x, y];
                    bool test_fill = DataCore.Instance.tilesFill[testY * 100 + testX] < int.MaxValue;

                    // A line is drawn when the cell belongs to an unpurchased territory with id
                    // above 0, its neighbour has a different owner or none, and the neighbour is
                    // not denied. Example: (10, 4) in territory 3 next to purchased (11, 4) gives
                    // a line at (10.5, 4), flipped because dx is non-zero.
                    bool bDrawLine = test_conqest > 0 && test_conqest != conquestMap[testX, testY] && test_fill;
                    if (bDrawLine)
                        AddFenceTileLine(x + test.dx / 2f, y + test.dy / 2f, test.bFlipLine);
                }
            }
        }

        AddFenceTile_End();

        ALNOMEX.Log.Trace("BuildLandLimits in " + (Time.realtimeSinceStartup - dtStart) + " sec");
    }

    public override void AddTile(ITileSprite tile)
    {
        base.AddTile(tile);
        // After loading, and outside edit mode, each added ground tile flags the humans layer so
        // its next GeneratePeople places humans afresh.
        if (!SceneControl.territoryEditMode && SceneControl.Instance.loadingComplete)
        {
            Render.Getlayer_Humans().SetNeedRegenerateHumans();
        }
    }

    void AddFenceTile_Begin()
    {
        // The line mesh and its material are built once from the divider sprite and then shared by
        // every fence segment.
        if (FencesCtx.LineMesh == null)
        {
            Material material;
            FencesCtx.LineMesh = AddFenceTile_CreateMesh(LAND_DIVIDER_NAME, new Color(0.0f, 0.059f, 0.114f, 0.5f), out material);
            FencesCtx.MeshMaterial = material;
        }
    }

    Mesh AddFenceTile_CreateMesh(string SpriteName, Color DefVerexColor, out Material MeshMaterial)
    {
        tk2dSpriteCollectionData collectionData = null;
        // Fails loudly with KeyNotFoundException when the sprite name has no collection entry.
        if (!dataCore.bImagesSCDictionary.TryGetValue(SpriteName, out collectionData))
            throw new KeyNotFoundException("Sprite not found in bImagesSCDictionary: '" + SpriteName + "'");

        int spriteId = dataCore.bImagesSpriteIdsDictionary[SpriteName];
        tk2dSpriteDefinition spriteDef = collectionData.inst.spriteDefinitions[spriteId];

        // Basic geometry

        Vector3[] vertices = (Vector3[])spriteDef.positions.Clone();
        Color32[] colors = (new Color32[spriteDef.positions.Length]);

        // Setup vertex colors
        if (collectionData.inst.premultipliedAlpha)
        {
            // For premultiplied collections the color channels are scaled by alpha, so the default
            // (0, 0.059, 0.114, 0.5) becomes (0, 0.0295, 0.057, 0.5) before conversion to Color32.
            DefVerexColor.r *= DefVerexColor.a;
            DefVerexColor.g *= DefVerexColor.a;
            DefVerexColor.b *= DefVerexColor.a;
        }

        Color32 col = DefVerexColor;
        for (int i = 0; i < colors.Length; ++i)
            colors[i] = col;

        // Normals and tangents are set empty. The mesh keeps only the cloned positions, vertex
        // colors, and the sprite's UVs and indices.
        Vector3[] normals = new Vector3[0];
        Vector4[] tangents = new Vector4[0];


        // Create mesh
        Mesh mesh = new Mesh();
        // DontSave keeps this runtime mesh from being saved with the scene or unloaded as an
        // unused asset.
        mesh.hideFlags = HideFlags.DontSave;

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.colors32 = colors;
        mesh.uv = spriteDef.uvs;
        mesh.triangles = spriteDef.indices;

        // Setup material
        MeshMaterial = spriteDef.materialInst;
        return mesh;
    }

    /// <summary>
    /// Queues one copy of the line mesh at the world position of map point (x, y). A half-integer
    /// coordinate lands between two cells. flipped mirrors the segment on x.
    /// </summary>
    void AddFenceTileLine(float x, float y, bool flipped = false)
    {
        Matrix4x4 matrix = new Matrix4x4();
        var pos = AqGameMap.GameMapToWorld(new Vector2(x, y));
        var flipPos = flipped ? new Vector3(-1.0f, 1.0f, 1.0f) : new Vector3(1.0f, 1.0f, 1.0f);
        matrix.SetTRS(pos, transform.rotation, flipPos);

        var newInst = new CombineInstance();
        newInst.mesh = FencesCtx.LineMesh;
        newInst.transform = matrix;
        FencesCtx.Combine.Add(newInst);
    }

    void AddFenceTile_End()
    {
        FencesCtx.DoCombine(transform);
    }

    class FencesContext
    {
        /// <summary>
        /// Right, up, left and down neighbours. Horizontal offsets request a mirrored line.
        /// </summary>
        public static List<LineTestEntry> LinesTest = new List<LineTestEntry> {
            new LineTestEntry(+1, 0, true),
            new LineTestEntry(0, +1, false),
            new LineTestEntry(-1, 0, true),
            new LineTestEntry(0, -1, false)
        };

        public class LineTestEntry
        {
            public int dx;
            public int dy;
            public bool bFlipLine;
            public LineTestEntry(int dx, int dy, bool bFlipLine)
            {
                this.dx = dx;
                this.dy = dy;
                this.bFlipLine = bFlipLine;
            }
        }

        public Mesh LineMesh;
        public Material MeshMaterial;

        public List<CombineInstance> Combine = new List<CombineInstance>();
        public GameObject Container;
        public MeshFilter MeshFilter;
        public MeshRenderer Renderer;

        /// <summary>
        /// Creates the container on first use. It then replaces the container's mesh with the merge
        /// of all queued instances and empties the queue, so the next BuildLandLimits starts fresh.
        /// </summary>
        public void DoCombine(Transform parentTransform)
        {
            if (Container == null)
            {
                Container = new GameObject("CombinedMesh_Fences");
                MeshFilter = Container.AddComponent<MeshFilter>();
                Renderer = Container.AddComponent<MeshRenderer>();
                MeshFilter.mesh = new Mesh();
            }

            MeshFilter.mesh.Clear();
            MeshFilter.mesh.CombineMeshes(Combine.ToArray());
            Renderer.material = MeshMaterial;
            Combine.Clear();

            // The container is re-parented and moved to the layer's position on every call.
            Container.transform.parent = parentTransform;
            Container.transform.position = parentTransform.position;
        }
    }

    List<tk2dSprite> landMarks;
    FencesContext FencesCtx = new FencesContext();
    LandShadowContext LandShadowCtx = new LandShadowContext();
    ArrayList tmpTileSprites = new ArrayList();
    public bool IsLandMarksVisible { get { return isLandMarksVisible; } }
    private ITileSprite[,] roadTiles;
    private string MARK_IMAGE_NAME = "cell_ipad";
    private static string LAND_DIVIDER_NAME = "tileLine_1";
    private static string SALE_TILE_NAME = "Land_shadow";
    private bool isLandMarksVisible;

    private Vector2[] neighboursPositionOffsets = new Vector2[4]
    {
        new Vector2(1, 0),
        new Vector2(-1, 0),
        new Vector2(0, 1),
        new Vector2(0, -1)
    };

    /// <summary>
    /// addMarkTile indexes this map directly, so a type without an entry throws
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<GroundTileType, Color> TypeToColor = new Dictionary<GroundTileType, Color>()
    {
        {GroundTileType.NONE, TileLayerBuildingsColors.none},
        {GroundTileType.FLOWER, TileLayerBuildingsColors.instance.flower},
        {GroundTileType.GARBAGE, TileLayerBuildingsColors.instance.garbage},
        {GroundTileType.UNABLE_TO_MOVE, TileLayerBuildingsColors.instance.unableToMove},
        {GroundTileType.RESIDENCE, TileLayerBuildingsColors.instance.residence},
        {GroundTileType.PRODUCTION, TileLayerBuildingsColors.instance.production},
        {GroundTileType.BUSINESS, TileLayerBuildingsColors.instance.business},
        {GroundTileType.DECOR, TileLayerBuildingsColors.instance.decor},
        {GroundTileType.QUEST, TileLayerBuildingsColors.instance.quest}
    };

    /// <summary>
    /// Creates a mark sprite for cell (x, y) and stores it in slot y * 100 + x, replacing any
    /// reference already there. The sprite sits 0.02 higher in z than the cell's world position.
    /// </summary>
    public void addMarkTile(int x, int y, GroundTileType type, bool active)
    {
        tk2dSprite markTile = Render.MakeEmptySprite();
        markTile.isTile = true;
        Render.SwitchSprite(markTile, MARK_IMAGE_NAME);
        markTile.color = TypeToColor[type];
        markTile.gameObject.SetActive(active);
        markTile.name = "Cell_" + x + "_" + y;
        markTile.transform.parent = transform;
        markTile.transform.localPosition = AqGameMap.GameMapToWorld(DataCore.Layer.GROUND, new Vector2(x, y)) + new Vector3(0f, 0f, 0.02f);
        landMarks[(y * 100) + x] = markTile;
    }

    public void delMarkTile(int x, int y)
    {
        // A Unity object reference tests false when null or destroyed, so empty slots are skipped.
        // The slot is then nulled so later checks see it as empty.
        if (landMarks[(y * 100) + x])
        {
            UnityEngine.Object.Destroy(landMarks[(y * 100) + x].gameObject);
            landMarks[(y * 100) + x] = null;
        }
    }

    /// <summary>
    /// Missing or destroyed marks are skipped. The flag records the requested state for
    /// IsLandMarksVisible.
    /// </summary>
    void SetLandMarksVisible(bool visible)
    {
        foreach (var landMark in landMarks)
        {
            if (landMark)
                landMark.gameObject.SetActive(visible);
        }
        isLandMarksVisible = visible;
    }

    public void showLandMarksMap()
    {
        SetLandMarksVisible(true);
    }

    public void hideLandMarksMap()
    {
        SetLandMarksVisible(false);
    }

    /// <summary>
    /// Truncates pos to a cell. Returns the key of the first territory in dictionary order that
    /// contains it, or -1 when none does.
    /// </summary>
    public int SelectedArea(Vector2 pos)
    {
        int x = (int)pos.x;
        int y = (int)pos.y;
        foreach (KeyValuePair<int, TerritoryData> territory in dataCore.territories)
        {
            if (territory.Value.isConsist(x, y))
                return territory.Key;
        }
        return -1;
    }

    /// <summary>
    /// Only cells still holding the sale tile id are reset to -1. Other fill values on the
    /// territory's land stay as they are.
    /// </summary>
    private void ClearTerritoryForSale(int territoryID)
    {
        int saleTileID = dataCore.buildData[SALE_TILE_NAME].Id;
        foreach (Vector2 loc in DataCore.Instance.territories[territoryID].lands)
        {
            int location = (int)loc.x + (int)loc.y * 100;
            if (dataCore.tilesFill[location] == saleTileID)
                dataCore.tilesFill[location] = -1;
        }
    }

    public void buyLandConfirmed(int territoryID)
    {
        AudioManager.PlaySound(AudioManager.SoundID.LAND_BUY);
        DataCore.Instance.territories[territoryID].purchased = true;
        // Sale marks are cleared before InitLandsForSale reruns. That method writes only
        // unpurchased territories, so it would leave this territory's old marks in place.
        ClearTerritoryForSale(territoryID);
        InitLandsForSale();
        // Fences are rebuilt after the purchased flag is set, so this territory drops out of the
        // conquest map.
        BuildLandLimits();

        TileLayer buildingsLayer = Render.Getlayer_Buildings();
        // The quest building cache is cleared before every building on the buildings layer
        // re-evaluates its quest state.
        QuestBuildingData.ClearCache();
        foreach (ITileBuilding building in buildingsLayer.AllTiles)
        {
            building.UpdateQuestBuildingState();
        }

        Render.Getlayer_Buildings().RecalcEco();
        DataCore.Instance.OpenTerritory(territoryID);
        Messenger<int>.Broadcast("OpenTerritory", territoryID, MessengerMode.DONT_REQUIRE_LISTENER);
        Analytics.TerritoryBuy(DataCore.Instance.territories[territoryID].level);
        DataCore.questCore.ExpandTerritory(territoryID);
    }

    /// <summary>
    /// Removes any previous temporary road first. Decor buildings get no road. Each cell on
    /// Utilities.RoadPath gets a Road tile, added both to this layer and to dataCore, and tracked
    /// so ClearRoadTmpSprites can remove it.
    /// </summary>
    public void BuildRoadTo(ITileSprite tile)
    {
        ClearRoadTmpSprites();
        if (tile.BuildType == BuildingTypeEnum.DECOR)
            return;


        ArrayList path = Utilities.RoadPath(tile);
        TileLayer buildingsLayer = Render.Getlayer_Buildings();
        foreach (Vector2 v in path)
        {
            ITileSprite roadTile = TileSprite.Factory.Create("Road", v);
            AddTile(roadTile);
            dataCore.AddTile(roadTile, false);
            tmpTileSprites.Add(roadTile);
        }
        // While the buildings layer is hidden, the land marks are shown along with the road.
        if (!buildingsLayer.layerIsVisible)
        {
            showLandMarksMap();
        }
    }

    public void ClearRoadTmpSprites()
    {
        // Tracked tiles are destroyed from the end backward, then the list is emptied.
        for (int i = tmpTileSprites.Count - 1; i >= 0; i--)
        {
            (tmpTileSprites[i] as ITileSprite).Destroy();
        }
        tmpTileSprites.Clear();
    }

    /// <summary>
    /// Forgets the temporary road tiles without destroying them, so a later ClearRoadTmpSprites
    /// leaves them in place.
    /// </summary>
    public void ResetRoadTmpSprites()
    {
        tmpTileSprites.Clear();
    }

    public void clearRoadFrom(ITileSprite tile)
    {
        clearRoadFrom((int)tile.Position.x, (int)tile.Position.y);
    }

    /// <summary>
    /// Empties the roadTiles grid and refills it from every tile now on this layer, indexed by
    /// truncated position, before pruning starts at (x, y).
    /// </summary>
    public void clearRoadFrom(int x, int y)
    {
        for (int i = 0; i < 100; ++i)
            for (int j = 0; j < 100; ++j)
                roadTiles[i, j] = null;

        foreach (ITileSprite tile in AllTiles)
            roadTiles[(int)tile.Position.x, (int)tile.Position.y] = tile;

        ClearRoadCell(x, y);
    }

    /// <summary>
    /// Prunes a dead end. A cell off the map or without a tile stops the walk. A tile with fewer
    /// than two occupied neighbours (by dataCore.EmptyCell) is destroyed, and the walk continues
    /// into those neighbours. Two or more occupied neighbours keep the cell and end that branch.
    /// Cleared cells are null, so revisiting one returns at once.
    /// </summary>
    void ClearRoadCell(int x, int y)
    {
        if (x < 0 || y < 0 || x >= 100 || y >= 100 || roadTiles[x, y] == null)
            return;

        List<Vector2> occupiedNeighbours = new List<Vector2>();
        foreach(Vector2 v in neighboursPositionOffsets)
        {
            if (!dataCore.EmptyCell((int)x + (int)v.x, (int)y + (int)v.y))
            {
                occupiedNeighbours.Add(new Vector2(x + (int)v.x, y + (int)v.y));
            }
        }

        if (occupiedNeighbours.Count < 2)
        {
            if(roadTiles[x, y] != null)
            {
                roadTiles[x, y].Destroy();
                roadTiles[x, y] = null;
            }
            
            foreach (Vector2 v in occupiedNeighbours)
            {
                ClearRoadCell((int)v.x, (int)v.y);
            }
        }
    }
}
