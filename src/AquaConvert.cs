/*
 * Converts Vector2 and Vector3 values to and from pipe-delimited strings, prefixed with the type
 * name while bCheckType is true, and formats Guid values with their own ToString. For example, a
 * Vector2 of (1.5, 2) becomes "Vector2|1.5|2" on a culture that uses a dot as the decimal mark.
 * The public ToString and FromString<T> pick a branch by comparing type names as strings and throw
 * for any other type; the private overloads do the formatting and parsing.
 */
using System;
using UnityEngine;

[Obsolete("This class is not culture invariant, and may cause problems on different cultures with different number formats. Use StringConverter instead.")]
static class AquaConvert
{
    /// <summary>
    /// Replaced with a new builder on every ToString call, so no text carries over between calls.
    /// </summary>
    static System.Text.StringBuilder sb;
    static readonly string delim = "|";
    static readonly string[] delimarr = new string[] { "|" };
    static readonly bool bCheckType = true;

    /// <summary>
    /// A Guid is written without a type prefix, so it cannot be read back through
    /// FromString&lt;T&gt;, which handles only the two vector types.
    /// </summary>
    public static string ToString(object val)
    {
        string valTypeName = val.GetType().Name;
        if (valTypeName == typeof(Vector2).Name)
        {
            return ToString((Vector2)val);
        }
        else if (valTypeName == typeof(Vector3).Name)
        {
            return ToString((Vector3)val);
        }
        else if (valTypeName == typeof(System.Guid).Name)
        {
            return ((System.Guid)val).ToString();
        }

        throw new Exception("AquaConvert::ToString() not implemented.");
    }

    static string ToString(Vector2 val)
    {
        sb = new System.Text.StringBuilder();

        if (bCheckType)
        {
            sb.Append(val.GetType().Name);
            sb.Append(delim);
        }

        sb.Append(val.x.ToString());
        sb.Append(delim);
        sb.Append(val.y.ToString());

        return sb.ToString();
    }

    static string ToString(Vector3 val)
    {
        sb = new System.Text.StringBuilder();

        if (bCheckType)
        {
            sb.Append(val.GetType().Name);
            sb.Append(delim);
        }

        sb.Append(val.x.ToString());
        sb.Append(delim);
        sb.Append(val.y.ToString());
        sb.Append(delim);
        sb.Append(val.z.ToString());

        return sb.ToString();
    }

    /// <summary>
    /// Returns the vector boxed as object, so callers must cast the result to T.
    /// </summary>
    public static object FromString<T>(string str)
    {
        string valTypeName = typeof(T).Name;
        if (valTypeName == typeof(Vector2).Name)
        {
            return FromStringVector2(str);
        }
        else if (valTypeName == typeof(Vector3).Name)
        {
            return FromStringVector3(str);
        }

        throw new Exception("AquaConvert::FromString<" + valTypeName + ">() not implemented.");
    }

    static Vector2 FromStringVector2(string str)
    {
        Vector2 v2 = new Vector2();
        // RemoveEmptyEntries drops empty fields, so "Vector2||2" yields only two parts and reading
        // parts[2] throws IndexOutOfRangeException.
        string[] parts = str.Split(delimarr, System.StringSplitOptions.RemoveEmptyEntries);

        string partType = string.Empty;
        string partX = "0";
        string partY = "0";
        bool bCheck = true;

        if (bCheckType)
        {
            partType = parts[0];
            partX = parts[1];
            partY = parts[2];
            bCheck = partType == typeof(Vector2).Name;
        }
        else
        {
            partX = parts[0];
            partY = parts[1];
            bCheck = true;
        }
        
        // A type-name mismatch is not an error: the vector keeps its zero default, so
        // "Vector3|1|2|3" read as a Vector2 returns (0, 0).
        if (bCheck)
        {
            v2.x = float.Parse(partX);
            v2.y = float.Parse(partY);
        }

        return v2;
    }

    static Vector3 FromStringVector3(string str)
    {
        Vector3 v3 = new Vector2();
        string[] parts = str.Split(delimarr, System.StringSplitOptions.RemoveEmptyEntries);

        string partType = string.Empty;
        string partX = "0";
        string partY = "0";
        string partZ = "0";
        bool bCheck = true;

        // With the prefix, four fields are required. "Vector3|1|2|3" gives parts [Vector3, 1, 2,
        // 3] and the result (1, 2, 3); a Vector2 string has only three parts and throws at
        // parts[3].
        if (bCheckType)
        {
            partType = parts[0];
            partX = parts[1];
            partY = parts[2];
            partZ = parts[3];
            bCheck = partType == typeof(Vector3).Name;
        }
        else
        {
            partX = parts[0];
            partY = parts[1];
            partZ = parts[2];
            bCheck = true;
        }

        if (bCheck)
        {
            v3.x = float.Parse(partX);
            v3.y = float.Parse(partY);
            v3.z = float.Parse(partZ);
        }

        return v3;
    }



}
