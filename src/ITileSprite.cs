/*
 * Sprite-level contract for objects drawn on the tile map. Loading is split into two steps:
 * LoadData reads an ITileData from a load context, and ApplyData applies it. There is also a
 * PostLoad call, and Save writes through a write flow and returns a bool. The rest covers bounds,
 * building data, type and level, selection and lifting, hit testing, rotation, color, alpha,
 * layer, visibility, flower, garbage and road flags, and a per-call Update.
 */
using QuadTreeLib;
using UnityEngine;

public interface ITileSprite : ITileObject, IHasRect
{
    void PostLoad();
    /// <summary>
    /// Returns a bool from writing through the flow, so callers learn the outcome of each save.
    /// </summary>
    bool Save(IStateWriteFlow flow);
    ITileData LoadData(IStateLoadContext context);
    void ApplyData(ITileData data);

    Bounds        Bounds { get; }
    BuildingData  BuildData { get; }
    BuildingTypeEnum   BuildType { get; }
    string        Name { get; }
    int           Level { get; }
    int           MaxLevel { get; }
    void          Destroy();
    void          InitSprites();
    void          ClearSprites();
    void          DebugDraw_BoundPoly();
    bool          IsSelected { get; set; }
    bool          IsLiftedUp { get; set; }
    bool          HitTest(Vector2 screenPoint);
    Rect          RectSimple { get; }
    void          Rotate();
    bool          Rotated { get; }
    void          SetAlpha(float a);
    void          SetColor(Color color);
    void          SetLayer(TileLayer layer);
    Transform Transform { get; }
    bool          Visible { get; set; }
    bool          IsFlower { get; }
    bool          IsGarbage { get; }
    bool          IsRoad { get; }
    void          Update();
}
