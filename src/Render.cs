/*
 * Keeps the tile layers in one list indexed by DataCore.Layer value, builds tk2d sprites from
 * DataCore's name-keyed collection and id dictionaries, places bobbing guidance arrows, refreshes
 * the currency and level labels, and saves and loads layers. Init sets the static instance and
 * allocates one empty slot per layer type. Load then consumes the saved layer data. PostLoad
 * constructs any layer still missing, fills it and sorts it. PostCreate refreshes labels and
 * recalculates ecology and happiness. Label refreshes can be suspended by tokens from
 * LockLabelsUpdate; the last release refreshes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using ArrowType = Render.ArrowType;

public class Render
{
    public const float TILE_WIDTH = 77.0f;
    public const float TILE_HEIGHT = 38.0f;
    public const float RES_X = 960.0f;
    public const float RES_Y = 640.0f;
    public const float CAMERA_SIZE = 1f;
    public const float CAMERA_ASPECT = 1.5f;

    /// <summary>
    /// World units per screen pixel: the camera spans 2 * 1 * 1.5 = 3 units over 960 px, so SX =
    /// 0.003125; SY is 2 / 640, the same value.
    /// </summary>
    public const float SX = 1f / (RES_X / (CAMERA_SIZE * 2 * CAMERA_ASPECT));
    public const float SY = 1f / (RES_Y / (CAMERA_SIZE * 2));

    public const float SPRITE_LAYER_OFFSET_Z = -0.001f;
    public const string ARROW_SPRITE_NAME_TUTORIAL = "arrow_orange_tutorial";
    public const string ARROW_SPRITE_NAME = "arrow_orange";
    public const string ARROW_CAMERA_NAME = "arrowCamera";

    public enum ArrowType
    {
        top,
        bottom,
        left,
        right
    }

    /// <summary>
    /// Half a tile in world units: HW = 77 * 0.003125 / 2 ≈ 0.1203 and HH = 38 * 0.003125 / 2 =
    /// 0.059375; TILE_X and TILE_Y hold the same values.
    /// </summary>
    public const float HW = TILE_WIDTH * SX / 2;
    public const float HH = TILE_HEIGHT * SY / 2;

    public const float TILE_X = TILE_WIDTH * SX / 2;
    public const float TILE_Y = TILE_HEIGHT * SY / 2;

    private static Render instance = null;

    public const float alphaSelectedBuilding = 0.4f;

    public const float OFFSET_X = 0;
    /// <summary>
    /// Vertical offset given to every layer that EnsureLayersExists constructs.
    /// </summary>
    public const float OFFSET_Y = 5.9375f;
    

    /// <summary>
    /// One slot per DataCore.Layer, indexed by the enum value cast to int. A slot stays null until
    /// a layer is registered or constructed.
    /// </summary>
    protected List<TileLayer> layers = new List<TileLayer>();
    private Dictionary<String, tk2dSpriteCollectionData> spriteCollections = new Dictionary<String, tk2dSpriteCollectionData>();


    /// <summary>
    /// Cleared by ClearArrows when the arrow being removed hangs under an AqBuildingRoot.
    /// </summary>
    public ITileBuilding currentTileWithArrowShortcut;
    public GameObject currentArrow;
    protected bool bIslayersCreated = false;

    private DataCore dataCore;
    private SceneControl sceneControl;
    public GameObject BuildingBgPrefab;

    public Render()
    {
    }

    /// <summary>
    /// Creates the singleton only when none exists; a second call logs an error and keeps the
    /// existing object. Init later replaces instance with whichever Render it is called on.
    /// </summary>
    public static void InitInstance()
    {
        if (instance != null)
        {
            ALNOMEX.Log.Error("Render::InitInstance() inconsistent. instance != null");
            return;
        }

        instance = new Render();
    }

    public static void ShutdownInstance()
    {
        if (instance == null)
        {
            ALNOMEX.Log.Error("Render::ShutdownInstance() inconsistent. instance == null");
            return;
        }

        instance = null;
    }

    public static bool IsInitialized { get { return instance != null; } }

    /// <summary>
    /// Logs an error but still returns null when no instance exists, so callers must handle null.
    /// </summary>
    public static Render Instance
    {
        get
        {
            if (instance == null)
            {
                ALNOMEX.Log.Error("Render::Instance::get inconsistent. instance == null");
            }
            return instance;
        }
    }

    /// <summary>
    /// Number of outstanding label locks; labels update only while it is zero.
    /// </summary>
    int mLabelsUpdateLockCount;
    public bool labelsUpdateEnabled { get { return mLabelsUpdateLockCount < 1; } }

    /// <summary>
    /// Each call adds one lock and returns its release action. The captured flag makes a release
    /// count only once. Example: with two locks taken, the first release leaves the count at 1 and
    /// refreshes nothing. The second brings it to 0 and refreshes coins, XP, rubies, ecology and
    /// holiday. The level label is not part of that refresh.
    /// </summary>
    public Action LockLabelsUpdate()
    {
        mLabelsUpdateLockCount++;

        bool released = false;
        return () =>
        {
            if(!released)
            {
                released = true;
                mLabelsUpdateLockCount--;

                if(labelsUpdateEnabled)
                {
                    UpdateLblCoins();
                    UpdateLblXP();
                    UpdateLblRubies();
                    UpdateLblEcology();
                    UpdateLblHoliday();
                }
            }
        };
    }
    

    /// <summary>
    /// Becomes true only after EnsureLayersExists has filled every slot.
    /// </summary>
    public static bool IsLayersCreated { get { return instance.bIslayersCreated; } }

    /// <summary>
    /// Returns a copy of the list, so callers can iterate while slots change; entries may be null
    /// before PostLoad.
    /// </summary>
    public static TileLayer[] GetLayers()
    {
        TileLayer[] arr = new TileLayer[instance.layers.Count];
        instance.layers.CopyTo(arr);
        return arr;
    }

    /// <summary>
    /// Returns null when there is no instance or the index is past the list. The slot itself may
    /// also still be null.
    /// </summary>
    public static TileLayer GetLayer(DataCore.Layer LayerType)
    {
        if (instance == null)
        {
            return null;
        }

        int i = (int)LayerType;
        return i < instance.layers.Count ? instance.layers[i] : null;
    }

    /// <summary>
    /// An occupied slot is reported and pauses the editor, but is then overwritten anyway. The list
    /// must already be sized by Init, or the index assignment throws.
    /// </summary>
    public static void RegisterLayer(TileLayer Layer)
    {
        TileLayer l = Render.GetLayer(Layer.LayerType);
        if (l != null)
        {
            ALNOMEX.Log.Error("fix this");
            Debug.Break();
        }
        instance.layers[(int)Layer.LayerType] = Layer;
    }

    public static TileLayerAir Getlayer_Air()
    {
        return (TileLayerAir)Render.GetLayer(DataCore.Layer.AIR);
    }
    public static TileLayerBuildings Getlayer_Buildings()
    {
        return (TileLayerBuildings)Render.GetLayer(DataCore.Layer.BUILDINGS);
    }
    public static TileLayerGround Getlayer_Ground()
    {
        return (TileLayerGround)Render.GetLayer(DataCore.Layer.GROUND);
    }
    public static TileLayerHumans Getlayer_Humans()
    {
        return (TileLayerHumans)Render.GetLayer(DataCore.Layer.HUMANS);
    }
    public static TileLayerPickups Getlayer_Pickups()
    {
        return (TileLayerPickups)Render.GetLayer(DataCore.Layer.PICKUPS);
    }
    /// <summary>
    /// Both public overloads funnel into the private one, with an empty context or with a context
    /// carrying the product.
    /// </summary>
    public void MakeArrowForTile(ITileBuilding tile)
    {
        MakeArrowForTile(tile, SelectTileContext.Empty);
    }
    public void MakeArrowForTile(ITileBuilding tile, ProductData product)
    {
        MakeArrowForTile(tile, new SelectTileContext() { product = product });
    }
    /// <summary>
    /// Stops if the tile's Transform is missing or destroyed (Unity's bool conversion). The arrow
    /// is made before SelectTile because MakeArrowAt runs ClearArrows. That may call
    /// SelectTile(null) for the previous arrow's building, which would undo a selection made first.
    /// For "quest_house4" the actions icon is hidden; ClearArrows shows it again.
    /// </summary>
    void MakeArrowForTile(ITileBuilding tile, SelectTileContext context)
    {
        if (!(tile.Transform))
        {
            return;
        }
        Render.MakeArrowAt(ArrowType.top, tile.Transform.position + tile.BaloonPosition + tile.baloon.positionAjust, tile.Transform);
         

        Render.Getlayer_Buildings().SelectTile(tile, context);
        if (tile.Name == "quest_house4")
        {
            UIController ui = SceneControl.Instance.mainUIController;
            foreach (var itemHide in ui.hideElementsAtEditMode)
            {
                if (itemHide.gameObject == ui.actionsIcons.gameObject)
                {
                    itemHide.HideElement();
                }
            }
        }
    }
    /// <summary>
    /// Removes the current arrow first, and uses the tutorial sprite until the tutorial is
    /// finished. The arrow copies the target's render layer and is parented to it with unit local
    /// scale. It is pulled 1.02 toward negative z in front of the target. It bobs along the
    /// offset's dominant axis: |x| &gt; |y| gives horizontal motion, and a tie such as a zero
    /// offset gives vertical motion.
    /// </summary>
    public static GameObject MakeArrowForSprite(GameObject spr, float rotate, Vector3 offset)
    {
        instance.ClearArrows();

        tk2dSprite arrow = Render.MakeEmptySprite();
        Render.SwitchSprite(arrow, DataCore.tutorialFinished ? Render.ARROW_SPRITE_NAME : ARROW_SPRITE_NAME_TUTORIAL);
        arrow.gameObject.layer = spr.layer;
        arrow.transform.parent = spr.transform;
        arrow.transform.localScale = Vector3.one;
        arrow.scale = new Vector3(0.75f, 0.75f, 1);

        arrow.transform.Rotate(0, 0, rotate);
        arrow.transform.localPosition = new Vector3(offset.x, offset.y, offset.z - 1.02f);

        ComixOscillator o = arrow.gameObject.AddComponent<ComixOscillator>();
        o.amplitudeX = Mathf.Abs(offset.x) > Mathf.Abs(offset.y) ? 0.1f : 0f;
        o.amplitudeY = Mathf.Abs(offset.x) > Mathf.Abs(offset.y) ? 0f : 0.1f;

        instance.currentArrow = arrow.gameObject;
        
        return arrow.gameObject;
    }
    /// <summary>
    /// The arrow goes on the layer numbered one above "GUI" and always uses the non-tutorial
    /// sprite. Top and bottom arrows bob vertically, and left and right arrows bob horizontally.
    /// World position is set before parenting, and Unity keeps world position when the parent
    /// changes. With no posParent the arrow goes under the buildings layer on the arrow layer. With
    /// a posParent it takes the parent's layer, so the arrow camera made here for the arrow layer
    /// does not show it.
    /// </summary>
    public static void MakeArrowAt(ArrowType aType, Vector3 pos, Transform posParent = null)
    {
        int arrowLayer = LayerMask.NameToLayer("GUI") + 1;

        instance.ClearArrows();

        tk2dSprite arrow = Render.MakeEmptySprite();
        Render.SwitchSprite(arrow, Render.ARROW_SPRITE_NAME);
        arrow.scale = new Vector3(0.75f, 0.75f, 1);
        arrow.transform.Rotate(0, 0, Render.GetArrowRotation(aType));
        arrow.transform.position = pos;

        ComixOscillator o = arrow.gameObject.AddComponent<ComixOscillator>();
        if(aType == ArrowType.bottom || aType == ArrowType.top)
        {
            o.amplitudeY = 0.1f;
        }
        else
        {
            o.amplitudeX = 0.1f;
        }
        instance.currentArrow = arrow.gameObject;
        GameObject arrowCamera = ArrowCameraController.CreateArrowCamera(arrowLayer);
        arrowCamera.name = Render.ARROW_CAMERA_NAME;
        arrow.transform.parent = posParent ?? Render.Getlayer_Buildings().transform;
        arrow.gameObject.layer = posParent != null ? arrow.transform.parent.gameObject.layer : arrowLayer;
    }

    /// <summary>
    /// The target must have a Renderer. The arrow sits 0.1 beyond half the bounds on the chosen
    /// side. Example: bounds 0.4 high with top gives offset (0, 0.3). Bottom-interface targets
    /// first make that interface visible again.
    /// </summary>
    public static GameObject MakeArrowForSprite(GameObject spr,  Render.ArrowType aType)
    {
        if (SceneControl.Instance.mainUIController.IsChildOfBottomUI(spr))
        {
            SceneControl.Instance.mainUIController.HideShowBottomInterface(false);
        }
        Bounds bounds = spr.GetComponent<Renderer>().bounds;
        Vector2 offset;
        switch (aType)
        {
            case ArrowType.top:
                offset = new Vector2(0, 0.1f + bounds.size.y/2);
                break;
            case ArrowType.bottom:
                offset = new Vector2(0, -0.1f - bounds.size.y/2);
                break;
            case ArrowType.left:
                offset = new Vector2(-0.1f - bounds.size.x / 2, 0);
                break;
            case ArrowType.right:
                offset = new Vector2(0.1f + bounds.size.x / 2, 0);
                break;
            // Out-of-range values are treated like right.
            default:
                offset = new Vector2(0.1f + bounds.size.x / 2, 0);
                break;
        }
        float rotate = GetArrowRotation(aType);
        return MakeArrowForSprite(spr, rotate,(Vector3) offset);
    }

    /// <summary>
    /// Z rotation in degrees, with top as the sprite's own orientation: bottom is 180, left 90,
    /// right -90, and unknown values match right.
    /// </summary>
    public static float GetArrowRotation(ArrowType aType)
    {
        switch (aType)
        {
            case ArrowType.top:
                return 0;
            case ArrowType.bottom:
                return 180;
            case ArrowType.left:
                return 90;
            case ArrowType.right:
                return -90;
            default:
                return -90;
        }
    }
    /// <summary>
    /// The quest_house4 actions icon is restored first, except in EDIT_BUILD mode. Before the
    /// tutorial is finished the method returns at that point, so no arrow or arrow camera is
    /// destroyed then. Otherwise it removes the camera named arrowCamera under the main camera and
    /// the current arrow. If the arrow's parent is a building root, it also drops the shortcut tile
    /// and clears the selection.
    /// </summary>
    public void ClearArrows()
    {
        ITileSprite selected = Render.Getlayer_Buildings().SelectedTile;
        if (selected != null)
        {
            if (selected.Name == "quest_house4")
            {
                UIController ui = SceneControl.Instance.mainUIController;
                foreach (var itemHide in ui.hideElementsAtEditMode)
                {
                    if (itemHide.gameObject == ui.actionsIcons.gameObject && DataCore.Instance.currentMode != DataCore.Mode.EDIT_BUILD)
                    {
                        itemHide.ShowElement();
                    }
                }
            }
        }
        if(!DataCore.tutorialFinished)
        {
            return;
        }
        Transform arrowCamera = Camera.main.transform.Find(Render.ARROW_CAMERA_NAME);
        if (arrowCamera != null)
        {
            GameObject.Destroy(arrowCamera.gameObject);
        }
        if (currentArrow != null)
        {
            if (currentArrow.transform.parent.GetComponent<AqBuildingRoot>() != null)
            {
                currentTileWithArrowShortcut = null;
                Render.Getlayer_Buildings().SelectTile(null);
            }
            GameObject.Destroy(currentArrow);
        }
    }

    /// <summary>
    /// Must run before Load, RegisterLayer or PostLoad, which all index into the slots it
    /// allocates.
    /// </summary>
    public void Init()
    {
        instance = this;
        sceneControl = SceneControl.Instance;
        dataCore = DataCore.Instance;

        // foundation layers pre-initialization
        InitializeLayers();
    }

    /// <summary>
    /// Reads the layer count written by Save, then walks TileLayer.Factory.FromReader for each
    /// layer. After every step it yields WaitForEndOfFrame, which spreads loading over frames.
    /// Nothing is read until the enumerable is iterated, for example by a coroutine.
    /// </summary>
    public IEnumerable Load(IStateLoadContext context)
    {
        ALNOMEX.StartupLogger.Log("Render.Load start");
        int cnt = context.reader.ReadInt32();
        for(int i = 0; i < cnt; ++i)
        {
            ALNOMEX.StartupLogger.Log("Render.Load {0}/{1}", i+1, cnt);
            // yield return on begin of layer deserob
            foreach (var state in TileLayer.Factory.FromReader(context))
            {
                GC.KeepAlive(state);
                yield return new WaitForEndOfFrame();
            }
        }
        ALNOMEX.StartupLogger.Log("Render.Load finish");
    }

    /// <summary>
    /// AIR and HUMANS layers are skipped; the count is written first so Load knows how many layers
    /// follow. Example: with slots for AIR, BUILDINGS, GROUND, HUMANS and PICKUPS only, it writes 3
    /// and then those three layers in slot order. Always returns true.
    /// </summary>
    public bool Save(IStateWriteFlow flow)
    {
        BinaryWriter writer = flow.writer;
        List<int> layersToSave = new List<int>();
        for (int i = 0; i < layers.Count; ++i)
        {
            bool needSave = true;
            if (layers[i].LayerType == DataCore.Layer.AIR || layers[i].LayerType == DataCore.Layer.HUMANS)
                needSave = false;
            if (needSave)
                layersToSave.Add(i);
        }

        writer.Write(layersToSave.Count);

        for (int i = 0; i < layersToSave.Count; ++i)
        {
            layers[layersToSave[i]].Save(flow);
        }
        return true;
    }

    /// <summary>
    /// Dictionary.Add throws if the name is already registered.
    /// </summary>
    public void AddSpriteCollection(String name, tk2dSpriteCollectionData collection)
    {
        spriteCollections.Add(name, collection);
    }

    /// <summary>
    /// Replaces the list with one null slot per enum value. Indexing by (int)enum works only while
    /// the values run 0 to n-1.
    /// </summary>
    void InitializeLayers()
    {
        if (layers.Count != 0)
        {
            ALNOMEX.Log.Error("fix this");
        }
        Array layerTypes = Enum.GetValues(typeof(DataCore.Layer));
        layers = new List<TileLayer>(new TileLayer[layerTypes.Length]);
    }

    /// <summary>
    /// Constructs a layer for every empty slot and marks layers as created; slots filled by loading
    /// are kept.
    /// </summary>
    void EnsureLayersExists()
    {
        Array layerTypes = Enum.GetValues(typeof(DataCore.Layer));
        foreach (DataCore.Layer layerType in layerTypes)
        {
            if (layers[(int)layerType] == null)
            {
                var layer = TileLayer.Factory.Construct(layerType, new Vector2(0, OFFSET_Y));
                layers[(int)layerType] = layer;
            }
        }
        bIslayersCreated = true;
    }

    /// <summary>
    /// Must follow Load so loaded layers are kept. Every layer is filled to a 37×20 size, then
    /// sorted from the camera's initial position.
    /// </summary>
    public void PostLoad(CameraController cameraController)
    {
        EnsureLayersExists();

        Vector2 mapSize = new Vector2(37, 20);
        foreach (TileLayer layer in GetLayers())
        {
            layer.InitialFillLayer(mapSize);
            layer.SortTilesFromWorldPosition(cameraController.initialPosition);
        }
    }

    /// <summary>
    /// Refreshes every label, including level, then recalculates ecology and happiness on the
    /// buildings layer.
    /// </summary>
    public void PostCreate()
    {
        this.UpdateLblCoins();
        this.UpdateLblEcology();
        this.UpdateLblLevel();
        this.UpdateLblRubies();
        this.UpdateLblXP();
        this.UpdateLblHoliday();

        Render.Getlayer_Buildings().RecalcEco();
        Render.Getlayer_Buildings().RecalcHappiness();
    }

    /// <summary>
    /// A false flag means the application is resuming, and each layer is resumed in slot order.
    /// </summary>
    public void OnApplicationPause(bool flag)
    {
        if (!flag)
        {
            // resume application
            for (int i = 0; i < layers.Count; ++i)
            {
                layers[i].Resume();
            }
        }
    }

    /// <summary>
    /// On a miss the ref arguments are left unchanged and only a trace is logged. Every name in the
    /// collection dictionary must also be in the id dictionary, or the lookup throws.
    /// </summary>
    public void FindSprite(String Name, ref tk2dSpriteCollectionData spriteCollection, ref int spriteId)
    {
        if (dataCore.bImagesSCDictionary.ContainsKey(Name))
        {
            spriteCollection = dataCore.bImagesSCDictionary[Name];
            spriteId = dataCore.bImagesSpriteIdsDictionary[Name];
        }
        else
        {
            ALNOMEX.Log.Trace("Render:FindSprite() Error : Not found " + Name);
        }
    }

    /// <summary>
    /// False when DataCore is not created, its dictionary is null, or the name is absent.
    /// </summary>
    public static bool ContainsStrite(String name)
    {
        if (!DataCore.isDataCoreCreated())
        {
            return false;
        }
        DataCore data = DataCore.Instance;
        return data != null && data.bImagesSCDictionary != null && data.bImagesSCDictionary.ContainsKey(name);
    }

    /// <summary>
    /// Null or empty names throw. Unknown names only log a warning and leave the sprite unchanged.
    /// ForceBuild rebuilds the mesh right away.
    /// </summary>
    public static void SwitchSprite(tk2dBaseSprite sprite, String Name)
    {
        if (String.IsNullOrEmpty(Name))
        {
            throw new ArgumentNullException("Name");
        }

        DataCore data = DataCore.Instance;
        if (data.bImagesSCDictionary.ContainsKey(Name))
        {
            sprite.SetSprite(data.bImagesSCDictionary[Name], data.bImagesSpriteIdsDictionary[Name]);
            sprite.ForceBuild();
        }
        else
        {
            ALNOMEX.Log.Warning("Render:SwitchSprite() Error : Not found " + Name);
        }
    }

    /// <summary>
    /// Loaded from the "Sprite" resource on first use and cached for the life of the process; each
    /// call then instantiates a fresh clone.
    /// </summary>
    static tk2dSprite spritePrefab;

    public static tk2dSprite MakeEmptySprite()
    {
        if(spritePrefab == null)
        {
            spritePrefab = (CGResourceLoader.Load("Sprite") as GameObject).GetComponent<tk2dSprite>();
        }
        return MonoBehaviour.Instantiate(spritePrefab);
    }

    /// <summary>
    /// An unknown image name still returns a sprite, showing whatever the prefab showed.
    /// </summary>
    public static tk2dSprite MakeSpriteForImageName(String imageName)
    {
        tk2dSprite newSprite = Render.MakeEmptySprite();
        newSprite.isTile = true;
        Render.SwitchSprite(newSprite, imageName);
        if (newSprite == null)
        {
            ALNOMEX.Log.Error("Render:MakeSpriteForImageName() Error : sprite is null for imgName= " + imageName);
        }

        return newSprite;
    }

    /// <summary>
    /// A null filter affects every building.
    /// </summary>
    public void HideBuildingsHints(Predicate<ITileBuilding> filter)
    {
        SetBuildingsHintsVisible(false, filter);
    }

    public void ShowBuildingHints(Predicate<ITileBuilding> filter)
    {
        SetBuildingsHintsVisible(true, filter);
    }

    /// <summary>
    /// Reused across calls and cleared for each footprint size, so the candidate list is not
    /// reallocated.
    /// </summary>
    readonly List<int> _CreateFlowersGarbage_freeCells = new List<int>();
    /// <summary>
    /// For each footprint size, collects every top-left cell where the footprint fits empty,
    /// encoded as y * MAP_SIZE + x. On a 40-cell map, index 83 decodes to row 2, column 3. Each key
    /// then draws one random candidate and removes it whether or not placement succeeds. Fewer
    /// flowers than keys can appear when candidates run out. Exceptions are logged and swallowed,
    /// and flowers already placed stay.
    /// </summary>
    public void CreateFlowersGarbage(Dictionary<Vector2, System.Collections.Generic.List<string>> keysBySize)
    {
        try
        {
            if(keysBySize.Count < 1 || SceneControl.territoryEditMode)
            {
                return;
            }

            // A list of one or no slots means Init has not sized the layers yet.
            if(layers.Count <= 1)
            {
                ALNOMEX.Log.Warning("can't create FLOWER, buildings layer hasn't exist yet. why?!");
                return;
            }

            foreach(var kv in keysBySize)
            {
                var keys = kv.Value;
                var xsize = (int)kv.Key.x;
                var ysize = (int)kv.Key.y;

                var freeCells = _CreateFlowersGarbage_freeCells;
                freeCells.Clear();
                // Count of start positions where the footprint still fits: for a footprint 2 wide,
                // positions 0 to MAP_SIZE - 2.
                var freeCellsMaxX = DataCore.MAP_SIZE - xsize + 1;
                var freeCellsMaxY = DataCore.MAP_SIZE - ysize + 1;
                for(var x = 0; x < freeCellsMaxX; ++x)
                {
                    for(var y = 0; y < freeCellsMaxY; ++y)
                    {
                        if(dataCore.IsMapRectEmptyUnsafe(x, y, xsize, ysize))
                        {
                            freeCells.Add(y * DataCore.MAP_SIZE + x);
                        }
                    }
                }

                var layer = layers[(int)DataCore.Layer.BUILDINGS];
                for(var i = 0; i < keys.Count; ++i)
                {
                    if(freeCells.Count == 0)
                    {
                        break;
                    }

                    var freeIndex = (int)(UnityEngine.Random.value * freeCells.Count);
                    var randomRow = freeCells[freeIndex] / DataCore.MAP_SIZE;
                    var randomCol = freeCells[freeIndex] % DataCore.MAP_SIZE;
                    // Rechecked because flowers placed earlier in this loop may now cover a cell
                    // that was free when the list was built.
                    if(dataCore.IsMapRectEmpty(randomCol, randomRow, xsize, ysize))
                    {
                        // Turns the flower with 50% odds, only if it is square or the swapped
                        // ysize × xsize footprint is also empty.
                        var rotate = (xsize == ysize || dataCore.IsMapRectEmpty(randomCol, randomRow, ysize, xsize)) && UnityEngine.Random.value > 0.5f;
                        var key = keys[i];
                        var data = BuildingData.ObjectByName(key);
                        var flower = TileBuilding.Factory.Create(key, new Vector2(randomCol, randomRow), data);
                        if(rotate)
                        {
                            flower.Rotate();
                        }
                        layer.AddTile(flower);
                        dataCore.AddTile(flower);
                    }
                    freeCells.RemoveAt(freeIndex);
                }
            }
        }
        catch(Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Skipped entirely while labels are locked; the last lock release calls it again. Uses the
    /// animated number effect when present, otherwise plain text. Also updates an open coins money
    /// panel.
    /// </summary>
    public void UpdateLblCoins()
    {
        if (labelsUpdateEnabled)
        {
            var coinsGUILabel = sceneControl.mainUIController.labelCoins;
            var tmpLabel = coinsGUILabel.gameObject.GetComponent<tk2dTextMeshEffect>();
            if (tmpLabel)
            {
                tmpLabel.ShowNumber(dataCore.coins);
            }
            else
            {
                coinsGUILabel.setText(UiStringConverter.ToString(dataCore.coins));
            }

            var moneyPanel = WindowsController.Instance.GetMoneyPanel(MoneyType.COINS);
            if (moneyPanel != null)
            {
                moneyPanel.label.ShowNumber(dataCore.coins);
            }
        }
    }

    public void UpdateLblRubies()
    {
        if(labelsUpdateEnabled)
        {
            var ruebiesGUILabel = sceneControl.mainUIController.labelRubies;
            var tmpLabel = ruebiesGUILabel.gameObject.GetComponent<tk2dTextMeshEffect>();
            if(tmpLabel)
            {
                tmpLabel.ShowNumber(dataCore.rubies);
            }
            else
            {
                ruebiesGUILabel.setText(UiStringConverter.ToString(dataCore.rubies));
            }

            var moneyPanel = WindowsController.Instance.GetMoneyPanel(MoneyType.RUBIES);
            if(moneyPanel != null)
            {
                moneyPanel.label.ShowNumber(dataCore.rubies);
            }
        }
    }

    /// <summary>
    /// Animates only when the label is active in the hierarchy; otherwise it writes the text
    /// directly through the tk2dTextMesh on the same object.
    /// </summary>
    public void UpdateLblHoliday()
    {
        if(labelsUpdateEnabled)
        {
            var holidayGUILabel = sceneControl.mainUIController.eventMoneyPanel.label;
            if(holidayGUILabel && holidayGUILabel.gameObject.activeInHierarchy)
            {
                holidayGUILabel.ShowNumber(dataCore.holidayMoney);
            }
            else
            {
                holidayGUILabel.gameObject.GetComponent<tk2dTextMesh>().setText(UiStringConverter.ToString(dataCore.holidayMoney));
            }

            var moneyPanel = WindowsController.Instance.GetMoneyPanel(MoneyType.HOLIDAY);
            if(moneyPanel != null)
            {
                moneyPanel.label.ShowNumber(dataCore.holidayMoney);
            }
        }
    }

    /// <summary>
    /// Also switches the low-ecology alarm. There is no money panel for ecology.
    /// </summary>
    public void UpdateLblEcology()
    {
        if(labelsUpdateEnabled)
        {
            var ecologyGUILabel = sceneControl.mainUIController.labelEcology;
            var tmpLabel = ecologyGUILabel.gameObject.GetComponent<tk2dTextMeshEffect>();
            if(tmpLabel)
            {
                tmpLabel.ShowNumber(dataCore.ecology);
            }
            else
            {
                ecologyGUILabel.setText(UiStringConverter.ToString(dataCore.ecology));
            }
            sceneControl.mainUIController.ShowEcoAlarm(dataCore.isLowEcology);
        }
    }

    public void UpdateLblXP()
    {
        if(labelsUpdateEnabled)
        {
            sceneControl.mainUIController.xpControl.Refresh();
        }
    }
    /// <summary>
    /// Not gated by the label lock, unlike the other label updates.
    /// </summary>
    public void UpdateLblLevel()
    {
        sceneControl.mainUIController.labelLevel.setText(dataCore.level + "");
    }

    /// <summary>
    /// Does nothing while the layer slots are not allocated.
    /// </summary>
    void SetBuildingsHintsVisible(bool visible, Predicate<ITileBuilding> filter)
    {
        if (layers.Count <= 1)
        {
            return;
        }

        TileLayerBuildings buildings = Render.Getlayer_Buildings();

        foreach (var item in buildings.AllTiles)
        {
            if (filter == null || filter(item))
            {
                item.baloon.Show(visible);
            }
        }
    }

    /// <summary>
    /// Happiness mode applies while placing or moving a BUSINESS building. In that mode, buildings
    /// with happiness at or below zero show a happiness balloon. Every other building shows an
    /// empty balloon only in play state or when production is broken, and never while buildings are
    /// hidden.
    /// </summary>
    public void UpdateBuildingHints()
    {
        bool needShow, needHappines;

        var newState = GameState.active as GameStateNewBuild;
        needHappines = newState != null && newState.SelectedTile.BuildType == BuildingTypeEnum.BUSINESS;
        if(!needHappines)
        {
            var moveState = GameState.active as GameStateMoveBuild;
            needHappines = moveState != null && moveState.selectedTile.BuildType == BuildingTypeEnum.BUSINESS;
        }

        if (layers.Count > 1 && Render.Getlayer_Buildings() != null && Render.Getlayer_Buildings().AllTiles != null)
        {
            foreach (var item in Render.Getlayer_Buildings().AllTiles)
            {
                if (needHappines && item.Happiness <= 0.0f)
                {
                    (item as TileBuilding).StartBaloonEffect(BaloonTypeEnum.Happiness);
                    needShow = true;
                }
                else
                {
                    needShow = (GameState.active is GameStatePlay || item.IsProductionBroken) && !SceneControl.Instance.mainUIController.isHidedBuildingsMode;
                    if (needShow)
                    {
                        (item as TileBuilding).StartBaloonEffect(BaloonTypeEnum.Empty, 0f, 0f);
                    }
                }                
                item.baloon.Show(needShow);
            }
        }
    }

    /// <summary>
    /// Covers go itself and its active children, since GetComponentsInChildren includes the root.
    /// Exclusions match GameObject names. Passing false restores color.
    /// </summary>
    public static void MakeGray(GameObject go,bool gray = true,List<string> excludeSprites = null)
    {
        var mySprites = go.GetComponentsInChildren<tk2dBaseSprite>();
        foreach (var spr in mySprites)
        {
            if (excludeSprites == null || !excludeSprites.Contains(spr.name)) {
                spr.blackAndWhite = gray;
            }
        }
        var myLabels = go.GetComponentsInChildren<tk2dTextMesh>();
        foreach (var lbl in myLabels)
        {
            if (excludeSprites == null || !excludeSprites.Contains(lbl.name)) {
                lbl.blackAndWhite = gray;
            }
        }
    }
}
