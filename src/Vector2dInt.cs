// Integer cell coordinates on the game map.
using System;
using UnityEngine;

[Serializable]
public struct Vector2dInt
{
    public int x;
    public int y;

    public Vector2dInt(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static explicit operator Vector2dInt(Vector2 v)
    {
        // Each axis is rounded by Mathf.RoundToInt, which sends halves to the even integer: (2.5,
        // 3.5) becomes (2, 4), and (-0.4, 0.6) becomes (0, 1).
        return new Vector2dInt(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }

    public static implicit operator Vector2(Vector2dInt v)
    {
        return new Vector2(v.x, v.y);
    }

    public static bool operator ==(Vector2dInt a, Vector2dInt b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2dInt a, Vector2dInt b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Vector2dInt && this == (Vector2dInt)obj;
    }

    public override int GetHashCode()
    {
        // Equal cells give equal hashes, since Equals compares both fields. Multiplying x by 397
        // keeps (1, 2) and (2, 1) apart, at 399 and 795.
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
