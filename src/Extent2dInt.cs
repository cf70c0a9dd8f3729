// How far a cell rectangle reaches out on each side, in whole cells.
using System;

[Serializable]
public struct Extent2dInt
{
    public int left;
    public int top;
    public int right;
    public int bottom;

    public Extent2dInt(int left, int top, int right, int bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
    }

    public RectInt Add(RectInt rect)
    {
        return new RectInt(rect.Left - left, rect.Top - top, rect.Width + left + right, rect.Height + top + bottom);
    }
}
