/*
 * Assigns sequential integer ids to distinct strings during a save and writes them out as a table.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public sealed class StateWriteStringMap : IStateWriteStringMap
{
    const int CAPACITY = 1024;

    List<StateStringId> _list;
    Dictionary<string, StateStringId> _map;

    public StateWriteStringMap()
    {
        _list = new List<StateStringId>(CAPACITY);
        _map = new Dictionary<string, StateStringId>(CAPACITY);
    }

    public IStateStringId GetStringId(string value)
    {
        StateStringId sid;
        if (!_map.TryGetValue(value, out sid))
        {
            // Ids follow insertion order starting at 0, so each id equals the string's index in
            // _list; a repeated value returns its existing id.
            sid = new StateStringId(_map.Count, value);
            _list.Add(sid);
            _map[value] = sid;
        }
        return sid;
    }
    
    public void Save(BinaryWriter writer)
    {
        int count = _list.Count;
        // The table is the count followed by each string in id order.
        writer.Write(count);
        for (var i = 0; i < count; i++)
        {
            writer.WriteUTF8String(_list[i].value);
        }
        writer.Flush();
    }
}
