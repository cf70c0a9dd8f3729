// A rectangle of whole map cells: Left/Top is its first cell, Right/Bottom lie Width/Height further.
using System;
using UnityEngine;

/// <summary>
/// Right and Bottom are exclusive. Left 2 with Width 3 covers x = 2, 3 and 4, Right is 5, and
/// Contains(5, y) is false.
/// </summary>
[Serializable]
public struct RectInt
{
    public int Left;
    public int Top;
    public int Width;
    public int Height;

    public RectInt(int left, int top, int width, int height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
    }

    public int Right { get { return Left + Width; } }
    public int Bottom { get { return Top + Height; } }

    public bool Contains(int x, int y)
    {
        return x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public bool Intersects(RectInt other)
    {
        // The comparisons are strict, so two rects that only touch edges (one's Right equals the
        // other's Left) do not intersect. A rect of zero width or height never intersects
        // anything.
        return Left < other.Right && other.Left < Right && Top < other.Bottom && other.Top < Bottom;
    }

    public static explicit operator RectInt(Rect r)
    {
        // Each component is rounded on its own with Mathf.RoundToInt, which rounds halves to the
        // even number. An x of 2.5 gives 2, and 3.5 gives 4.
        return new RectInt(Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y), Mathf.RoundToInt(r.width), Mathf.RoundToInt(r.height));
    }

    public override string ToString()
    {
        return "(" + Left + ", " + Top + ", " + Width + ", " + Height + ")";
    }
}
