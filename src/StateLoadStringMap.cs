/*
 * Reads a string table from binary data: an Int32 count followed by that many UTF-8 strings. Each
 * string's index becomes its id. One list gives lookup by index. A dictionary gives lookup by the
 * derived key "_" plus the hex of the index, not by the string's text.
 */
using System;
using System.Collections.Generic;
using System.IO;

public sealed class StateLoadStringMap : IStateLoadStringMap
{
    private List<StateStringId> _list;
    private Dictionary<string, StateStringId> _stringIdMap;

    public StateLoadStringMap(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        List<StateStringId> list = new List<StateStringId>(count);
        var stringIdMap = new Dictionary<string, StateStringId>(count, StringComparer.Ordinal);
        for (int i = 0; i < count; i++)
        {
            var stringId = new StateStringId(i, reader.ReadUTF8String());
            list.Add(stringId);
            stringIdMap.Add(stringId.stringId, stringId);
        }
        _list = list;
        _stringIdMap = stringIdMap;
    }

    public IStateStringId GetStringId(int id)
    {
        // An index outside 0 to count-1 throws ArgumentOutOfRangeException.
        return _list[id];
    }

    public IStateStringId GetStringId(string stringId)
    {
        // Keys look like "_1F" for index 31; an unknown key throws KeyNotFoundException.
        return _stringIdMap[stringId];
    }
}
