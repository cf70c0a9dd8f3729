/*
 * Converts between game-map cells and Unity world positions through fixed affine matrices.
 * Game-to-world multiplies by a precomputed matrix, which a per-layer variant follows with a Z
 * shift to that layer's depth. World-to-game applies a separately built inverse and can snap the
 * result to the nearest cell. The border helpers offset cell coordinates by half a cell to get the
 * four corners of an area, then project those corners into the world. All conversion state is
 * static and built once, so none of the methods need an instance.
 */
using System;
using UnityEngine;

public class AqGameMap: MonoBehaviour {
    public const int MAP_WIDTH = 100;
    public const int MAP_HEIGHT = 100;
    /// <summary>
    /// Equal to width and height minus one, which is the last index of a zero-based grid.
    /// </summary>
    public const int MAP_X_MAX = 99;
    public const int MAP_Y_MAX = 99;
    
    //constants that define which affine transformation applied to game map (see MatrixGameMapToWorld)
    private const float MAP_SLOPE = 19.560097f; // in degrees
    
    //pre-calculated values from constants
    //inverse cos of slope angle
    private static readonly float GAME_MAP_SLOPE_FACTOR = 1f / Mathf.Cos(0.34138808f);

    public static readonly Quaternion SlopeQuat = Quaternion.Euler(MAP_SLOPE, 0, 0);
    public static readonly Vector3 SlopeScale = new Vector3(1, GAME_MAP_SLOPE_FACTOR, 1);

    //transformation of coordinates from game map to world coordinates
    private static readonly Matrix4x4 MatrixGameMapToWorld = 
        Matrix4x4.TRS(new Vector3(0, 5.9375f - 0, 0), Quaternion.Euler(MAP_SLOPE, 0, 0), new Vector3(-1.0f, 0.4935065f*GAME_MAP_SLOPE_FACTOR, 1.0f)) *
        Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.Euler(0, 0, -135.0f), new Vector3(0.17014f, 0.17014f, 1.0f));
    
    //transformation of coordinates from world coordinates to game map
    private static readonly Matrix4x4 MatrixWorldToGameMap =
        (
        Matrix4x4.TRS(new Vector3(0, 5.9375f-0, 0), Quaternion.Euler(0, 0, 0), new Vector3(-1.0f, 0.4935065f, 1.0f)) *
        Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.Euler(0, 0, -135.0f), new Vector3(0.17014f, 0.17014f, 1.0f))
        ).inverse;


    /// <summary>
    /// Corner offsets of a unit cell around its center, in the bottom, left, top, right order used
    /// by the border helpers.
    /// </summary>
    private static readonly Vector2[] singleRectExtents = new[]
    {
        new Vector2(-1, -1) * 0.5f,
        new Vector2(1, -1) * 0.5f,
        new Vector2(1, 1) * 0.5f,
        new Vector2(-1, 1) * 0.5f
    };

    private static readonly Matrix4x4[] LayerMatrices;
    /// <summary>
    /// Each Layer value's int is used as an array index, so the enum must run from 0 without gaps.
    /// Each layer matrix applies the map transform first and then adds that layer's zDepth to Z.
    /// </summary>
    static AqGameMap()
    {
        var values = Enum.GetValues(typeof(DataCore.Layer));
        LayerMatrices = new Matrix4x4[values.Length];
        foreach (DataCore.Layer l in values )
        {
            var index = (int) l;
            var zReal = DataCore.LayerAttrs[l].zDepth;
            var matrixZ = Matrix4x4.TRS(new Vector3(0, 0, zReal), Quaternion.identity, Vector3.one);
            LayerMatrices[index] = matrixZ*MatrixGameMapToWorld;
        }
    }

    public bool UseTranformMatrix = true;
    public Color colorBorder = new Color(1, 1, 1, 0.05f);
    
    public bool DrawLabels = true;

    /// <summary>
    /// Allocates a new array on every call; the ref overload writes into a caller array instead,
    /// which must hold at least four elements.
    /// </summary>
    public static Vector3[] GetBorderPoints(Vector2dInt originGame, Extent2dInt radius)
    {
        var result = new Vector3[4]; 
        RectInt rect = radius.Add(new RectInt(originGame.x, originGame.y, 0, 0));
        // The half-cell offsets push the corners out to the cell edges, so the border encloses
        // whole cells instead of joining their centers.
        result[0] = GameMapToWorld(new Vector2(rect.Left, rect.Top) + singleRectExtents[0]);//bottom
        result[1] = GameMapToWorld(new Vector2(rect.Right, rect.Top) + singleRectExtents[1]);//left
        result[2] = GameMapToWorld(new Vector2(rect.Right, rect.Bottom) + singleRectExtents[2]);//top
        result[3] = GameMapToWorld(new Vector2(rect.Left, rect.Bottom) + singleRectExtents[3]);//right
        return result;
    }

    public static void GetBorderPoints(Vector2dInt originGame, Extent2dInt radius, ref Vector3[] worldPoints)
    {
        RectInt rect = radius.Add(new RectInt(originGame.x, originGame.y, 0, 0));

        worldPoints[0] = GameMapToWorld(new Vector2(rect.Left, rect.Top) + singleRectExtents[0]);//bottom
        worldPoints[1] = GameMapToWorld(new Vector2(rect.Right, rect.Top) + singleRectExtents[1]);//left
        worldPoints[2] = GameMapToWorld(new Vector2(rect.Right, rect.Bottom) + singleRectExtents[2]);//top
        worldPoints[3] = GameMapToWorld(new Vector2(rect.Left, rect.Bottom) + singleRectExtents[3]);//right
    }

    //one-y variant
    public static void GetBorderPoints(Vector2dInt originGame, ref Vector3[] worldPoints)
    {
        // For a single cell at (5,5) the corners are (4.5,4.5), (5.5,4.5), (5.5,5.5) and (4.5,5.5)
        // before projection.
        worldPoints[0] = GameMapToWorld(originGame + singleRectExtents[0]);//bottom
        worldPoints[1] = GameMapToWorld(originGame + singleRectExtents[1]);//left
        worldPoints[2] = GameMapToWorld(originGame + singleRectExtents[2]);//top
        worldPoints[3] = GameMapToWorld(originGame + singleRectExtents[3]);//right
    }

    /// <summary>
    /// Applied right to left: the point is scaled in X and Y and turned -135 degrees about Z, then
    /// scaled by (-1, 0.4935065 times the slope factor, 1), tilted by MAP_SLOPE about X and raised
    /// along Y.
    /// </summary>
    public static Vector3 GameMapToWorld(Vector2 gameMapPoint)
    {
        return MatrixGameMapToWorld.MultiplyPoint(gameMapPoint);
    }

    public static Vector3 GameMapToWorld(DataCore.Layer layer, Vector2 gameMapPoint)
    {
        return LayerMatrices[(int)layer].MultiplyPoint(gameMapPoint);
    }

    /// <summary>
    /// Its matrix is built without the forward matrix's slope tilt and slope factor and then
    /// inverted, so it undoes the untilted mapping.
    /// </summary>
    public static Vector2 WorldToGameMap(Vector3 worldPoint)
    {
        return MatrixWorldToGameMap.MultiplyPoint(worldPoint);
    }

    public static Vector2dInt WorldToGameMapInt(Vector3 worldPoint)
    {
        // The cast drops Z. Adding 0.5 before flooring rounds to the nearest cell, so 3.4 gives 3
        // and 3.6 gives 4.
        var p2 = (Vector2) MatrixWorldToGameMap.MultiplyPoint(worldPoint);
        p2 += singleRectExtents[2];

        return new Vector2dInt(Mathf.FloorToInt(p2.x), Mathf.FloorToInt(p2.y));
    }


}
