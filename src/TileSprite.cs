// A map tile with its own GameObject and sprites: the base of pickups, buildings and road tiles.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TileSprite : TileObject, ITileSprite
{
    public static class Factory
    {
        public static ITileSprite Create(string name, Vector2 position)
        {
            // createObject true gives the tile a GameObject, so the Position setter can move its
            // transform. InitSprites comes last and hangs each sprite at the transform's origin,
            // so the sprites follow the tile without being placed one by one.
            TileSprite tile = new TileSprite(name, TileObject.eTileObjectType.Sprite, true);
            tile.Size = Vector2.one;
            tile.Position = position;
            tile.InitSprites();
            return tile;
        }

        // Reads one record written by Save: the header, the fence, then the tile's own data.
        // The tile comes back loaded, or null when its kind or name is unknown.
        public static ITileSprite FromReader(IStateLoadContext context)
        {
            BinaryReader reader = context.reader;
            // The fields are read in exactly the order Save writes them; a change on either side
            // shifts every later read of the record.
            TileObject.eTileObjectType type = (TileObject.eTileObjectType)reader.ReadByte();
            // The layer byte is read only to step past it: the tile comes back with no layer until
            // SetLayer is called.
            reader.ReadByte();
            string name = reader.ReadString();
            Vector2 position = reader.ReadVector2();
            reader.ReadFence();

            ITileSprite tile;
            switch (type)
            {
                case TileObject.eTileObjectType.Building:
                    tile = TileBuilding.Factory.Construct(name, position);
                    break;
                case TileObject.eTileObjectType.Pickup:
                    tile = TilePickup.Factory.Construct(name, position);
                    break;
                case TileObject.eTileObjectType.Human:
                    tile = AqHuman.Factory.Construct(name, position);
                    break;
                case TileObject.eTileObjectType.Territory:
                    // Territory tiles start with number 0. ApplyData below replaces it with the
                    // number read from the record, and that happens before PostLoad tints the
                    // sprites.
                    tile = new TileTerritory(name, 0);
                    tile.Position = position;
                    break;
                default:
                    // Any other kind, Sprite included, becomes a plain one-cell TileSprite that
                    // keeps the kind read from the record, so Save writes that kind back
                    // unchanged.
                    TileSprite sprite = new TileSprite(name, type, true);
                    sprite.Size = Vector2.one;
                    sprite.Position = position;
                    tile = sprite;
                    break;
            }

            // When one of the Construct calls gives null, the load stops with InvalidDataException
            // instead of returning a tile.
            if (tile == null)
            {
                throw new InvalidDataException("TileSprite.FromReader: can't create tile " + name + " of type " + type);
            }

            // The tile's body follows the fence on the same reader. LoadData reads it through the
            // TileData that CreateLoadData picks for the tile's class, and ApplyData puts it on
            // the tile. Only then does PostLoad build the sprites, so a TileTerritory is tinted
            // with its loaded number and not with 0.
            tile.ApplyData(tile.LoadData(context));
            tile.PostLoad();
            return tile;
        }
    }

    // The territory that holds this map point, or null outside every territory.
    public static TerritoryData GetTerritoryAt(Vector2 mapPos)
    {
        // While the renderer is not initialized or has no ground layer, the answer is null and
        // TerritoryData is not asked at all.
        if (!Render.IsInitialized || Render.Getlayer_Ground() == null)
        {
            return null;
        }
        return TerritoryData.GetTerritory(mapPos);
    }

    protected string name;
    protected TileLayer layer;
    protected GameObject gameObject;
    protected bool rotated;
    protected bool visible = true;
    protected bool isSelected;
    protected bool isLiftedUp;

    /// <summary>
    /// The sprites hang under this tile's GameObject and belong to it: ClearSprites and Destroy
    /// destroy their objects.
    /// </summary>
    public List<tk2dSprite> Sprites = new List<tk2dSprite>();

    /// <summary>
    /// BuildData is looked up once, here, by name. With createObject false the tile has no
    /// GameObject, so Transform is null, and InitSprites, Rotate and UpdateWorldPosition leave the
    /// scene untouched.
    /// </summary>
    public TileSprite(string name, TileObject.eTileObjectType type, bool createObject)
    {
        this.name = name;
        tileType = type;
        BuildData = FindBuildData(name);
        if (createObject)
        {
            gameObject = new GameObject(name);
        }
    }

    public virtual string Name { get { return name; } }

    public Transform Transform { get { return gameObject != null ? gameObject.transform : null; } }

    public TileLayer Layer { get { return layer; } }

    public BuildingData BuildData { get; protected set; }

    protected static BuildingData FindBuildData(string name)
    {
        BuildingData data;
        DataCore dc = DataCore.Instance;
        // The result is null when DataCore is not up, has no build table, the name is null, or no
        // entry has that name.
        if (dc != null && dc.buildData != null && name != null && dc.buildData.TryGetValue(name, out data))
        {
            return data;
        }
        return null;
    }

    public virtual BuildingTypeEnum BuildType
    {
        get
        {
            BuildingData data = BuildData;
            return data != null ? data.BuildType : BuildingTypeEnum.NONE;
        }
    }

    public virtual int Level { get { return 0; } }
    public virtual int MaxLevel { get { return 0; } }

    public override Vector2 Position
    {
        get { return base.Position; }
        set
        {
            base.Position = value;
            UpdateWorldPosition();
        }
    }

    protected virtual void UpdateWorldPosition()
    {
        if (Transform == null)
        {
            return;
        }
        // With a layer, the layer's type goes into the map-to-world conversion; without one, the
        // plain conversion is used. SetLayer alone does not move the tile until the next Position
        // set or Rotate.
        Transform.position = layer != null ? AqGameMap.GameMapToWorld(layer.LayerType, position) : AqGameMap.GameMapToWorld(position);
    }

    /// <summary>
    /// Both rectangles are in map cells, starting at position and spanning the tile's Size. For a
    /// 2×3 tile at (4, 5), they cover x from 4 to 6 and y from 5 to 8.
    /// </summary>
    public Rect Rectangle { get { return new Rect(position, Size); } }
    public Rect RectSimple { get { return new Rect(position, Size); } }

    public Bounds Bounds
    {
        get
        {
            // Starting from a zero-size box at the first corner and taking in the other three
            // gives the smallest axis-aligned world box around the tile's four map corners,
            // however the map is projected into the world.
            Bounds b = new Bounds(AqGameMap.GameMapToWorld(position), Vector3.zero);
            b.Encapsulate(AqGameMap.GameMapToWorld(position + new Vector2(Size.x, 0f)));
            b.Encapsulate(AqGameMap.GameMapToWorld(position + new Vector2(0f, Size.y)));
            b.Encapsulate(AqGameMap.GameMapToWorld(position + Size));
            return b;
        }
    }

    // A point of the world (the callers pass SceneControl.touchPosUV) hits the tile when it falls on one of the
    // tile's map cells (with the half-tile offset that lines map points up with the cells, as TileLayer.TouchedTile has).
    public virtual bool HitTest(Vector2 worldPoint)
    {
        // A hidden tile is never hit.
        if (!visible)
        {
            return false;
        }
        // Example: a world point that maps to (2.7, 3.4) becomes (3.2, 3.9), which lies in a
        // one-cell tile at (3, 3). Rect.Contains includes the low edges and leaves out the high
        // ones, so (4.0, 3.5) belongs to the next cell.
        Vector2 mapPos = AqGameMap.WorldToGameMap(worldPoint) + new Vector2(0.5f, 0.5f);
        return RectSimple.Contains(mapPos);
    }

    public virtual void InitSprites()
    {
        // Sprites are made once: a tile without a GameObject, or one that already has sprites, is
        // left alone. If no sprite can be made for the image, the list stays empty and a later
        // call tries again.
        if (Transform == null || Sprites.Count > 0)
        {
            return;
        }
        BuildingData data = BuildData;
        // The build table's image name wins; a tile with no data or an empty image uses its own
        // name as the image.
        string image = data != null && !string.IsNullOrEmpty(data.Image) ? data.Image : name;
        tk2dSprite sprite = Render.MakeSpriteForImageName(image);
        if (sprite != null)
        {
            sprite.transform.parent = Transform;
            sprite.transform.localPosition = Vector3.zero;
            Sprites.Add(sprite);
        }
    }

    public virtual void ClearSprites()
    {
        // The null check skips entries whose objects Unity has already destroyed. Emptying the
        // list lets a later InitSprites build the sprites again.
        foreach (tk2dSprite sprite in Sprites)
        {
            if (sprite != null)
            {
                UnityEngine.Object.Destroy(sprite.gameObject);
            }
        }
        Sprites.Clear();
    }

    public virtual void Destroy()
    {
        // The tile leaves its layer first, then its sprite objects go, then its own GameObject.
        // Unity destroys objects at the end of the frame, so the fields still refer to them until
        // then.
        if (layer != null)
        {
            layer.RemoveTile(this);
        }
        ClearSprites();
        if (gameObject != null)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public virtual void DebugDraw_BoundPoly()
    {
        Bounds b = Bounds;
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(b.center, b.size);
    }

    public virtual bool IsSelected { get { return isSelected; } set { isSelected = value; } }
    public virtual bool IsLiftedUp { get { return isLiftedUp; } set { isLiftedUp = value; } }

    public virtual void Rotate()
    {
        // Rotation is a flip: width and height swap and the x scale changes sign, so a 2×3 tile
        // becomes 3×2 and its picture is mirrored. A second call undoes both. The world position
        // is set again at the end.
        rotated = !rotated;
        Size = new Vector2(Size.y, Size.x);
        if (Transform != null)
        {
            Vector3 s = Transform.localScale;
            Transform.localScale = new Vector3(-s.x, s.y, s.z);
        }
        UpdateWorldPosition();
    }

    public bool Rotated { get { return rotated; } }

    /// <summary>
    /// Only the alpha changes; each sprite keeps its own RGB. SetColor below replaces the whole
    /// color, alpha included.
    /// </summary>
    public virtual void SetAlpha(float a)
    {
        foreach (tk2dSprite sprite in Sprites)
        {
            Color c = sprite.color;
            c.a = a;
            sprite.color = c;
        }
    }

    public virtual void SetColor(Color color)
    {
        foreach (tk2dSprite sprite in Sprites)
        {
            sprite.color = color;
        }
    }

    public virtual void SetLayer(TileLayer layer)
    {
        // Only the field is set: the tile is not added to the layer, and its world position is not
        // updated here.
        this.layer = layer;
    }

    public virtual bool Visible
    {
        get { return visible; }
        set
        {
            // Only the sprites' objects are switched on or off, not the tile's own GameObject. The
            // flag also makes HitTest miss.
            visible = value;
            foreach (tk2dSprite sprite in Sprites)
            {
                if (sprite != null)
                {
                    sprite.gameObject.SetActive(value);
                }
            }
        }
    }

    // The same grouping the map uses: SERVICE buildings whose names hold "garbage_", "flower_" or "road".
    MapInfo.EBuildingGroup Group
    {
        get
        {
            // With map info and build data, the map's own grouping by build id decides. Otherwise
            // the name decides, checked case-blind in this order: "Garbage_Road" gives EBG_Garbage
            // and "ROAD_2" gives EBG_Roads.
            DataCore dc = DataCore.Instance;
            if (dc != null && dc.mapInfo != null && BuildData != null)
            {
                return dc.mapInfo.BuildingTypeGroupById(BuildData.Id);
            }
            string lower = name == null ? string.Empty : name.ToLowerInvariant();
            if (lower.Contains("garbage_")) return MapInfo.EBuildingGroup.EBG_Garbage;
            if (lower.Contains("flower_")) return MapInfo.EBuildingGroup.EBG_Flowers;
            if (lower.Contains("road")) return MapInfo.EBuildingGroup.EBG_Roads;
            return MapInfo.EBuildingGroup.EBG_Unknown;
        }
    }

    /// <summary>
    /// Each of these works out Group again on every read.
    /// </summary>
    public bool IsFlower { get { return Group == MapInfo.EBuildingGroup.EBG_Flowers; } }
    public bool IsGarbage { get { return Group == MapInfo.EBuildingGroup.EBG_Garbage; } }
    public bool IsRoad { get { return Group == MapInfo.EBuildingGroup.EBG_Roads; } }

    public virtual void Update()
    {
    }

    public virtual void PostLoad()
    {
        // After a load only the sprites are built, and InitSprites does nothing if a factory
        // already made them.
        InitSprites();
    }

    // The record header (kind, layer, name, position, fence) that Factory.FromReader reads, then the
    // common data that TileData.Load reads.
    public virtual bool Save(IStateWriteFlow flow)
    {
        BinaryWriter writer = flow.writer;
        // A tile with no layer writes BUILDINGS here. A subclass writes its own fields after this
        // call, in the order its TileData reads them.
        writer.Write((byte)TileType);
        writer.Write((byte)(layer != null ? layer.LayerType : DataCore.Layer.BUILDINGS));
        writer.Write(name);
        writer.WriteVector2(Position);
        writer.WriteFence();
        writer.Write(rotated);
        return true;
    }

    class TileSpriteData : TileData
    {
    }

    protected virtual TileData CreateLoadData()
    {
        // Subclasses with extra saved fields return their own TileData here, whose Load reads
        // those fields after the common data. LoadData only creates it and calls Load.
        return new TileSpriteData();
    }

    public ITileData LoadData(IStateLoadContext context)
    {
        TileData data = CreateLoadData();
        data.Load(context);
        return data;
    }

    public virtual void ApplyData(ITileData data)
    {
        // The cast needs the TileData that LoadData made. Tiles are built unrotated, so a saved
        // rotated tile gets one Rotate, with its Size swapped. Data equal to the current state
        // leaves the tile as it is, so applying the same data again changes nothing.
        TileData tileData = (TileData)data;
        if (tileData.rotated != rotated)
        {
            Rotate();
        }
    }
}
