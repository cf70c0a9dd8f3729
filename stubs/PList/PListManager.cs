// Stand-in for the PListManager script: parses plist text with the NuGet package plist-cil into the game's
// shapes — Hashtable for dict, ArrayList for array, int (long when larger), float, bool, string, DateTime, byte[].
using System;
using System.Collections;
using System.Text;
using Claunia.PropertyList;

public static class PListManager
{
    // Fills plist with the entries of the root dictionary; false (and plist left as it was) when the text
    // is no plist or its root is no dictionary.
    public static bool ParsePListFileFromText(string text, ref Hashtable plist)
    {
        NSObject root;
        try { root = PropertyListParser.Parse(Encoding.UTF8.GetBytes((text ?? "").TrimStart('\uFEFF'))); }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("PListManager: cannot parse plist: " + e.Message);
            return false;
        }
        if (!(root is NSDictionary dict)) return false;
        if (plist == null) plist = new Hashtable();
        foreach (var entry in dict) plist[entry.Key] = Convert(entry.Value);
        return true;
    }

    static object Convert(NSObject o)
    {
        switch (o)
        {
            case NSDictionary d:
                var table = new Hashtable();
                foreach (var entry in d) table[entry.Key] = Convert(entry.Value);
                return table;
            case NSArray a:
                var list = new ArrayList();
                foreach (NSObject item in a) list.Add(Convert(item));
                return list;
            case NSNumber n:
                if (n.isBoolean()) return n.ToBool();
                if (n.isInteger()) { long v = n.ToLong(); return v >= int.MinValue && v <= int.MaxValue ? (object)(int)v : v; }
                return n.floatValue();
            case NSString s: return s.Content;
            case NSDate date: return date.Date;
            case NSData data: return data.Bytes;
            default: return o?.ToString();
        }
    }
}
