/*
 * Basic tile map object: settable position and size as Vector2, and its read-only tile object
 * type.
 */
using UnityEngine;

public interface ITileObject
{
    Vector2 Position { get; set; }
    Vector2 Size { get; set; }
    TileObject.eTileObjectType TileType { get; }
}
