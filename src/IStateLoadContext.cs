/*
 * Everything a loader needs to read saved state: the binary reader, raw data bytes, save format,
 * last save time, save file info, and a map that resolves stored string ids.
 */
using System;
using System.IO;

public interface IStateLoadContext
{
    DateTime lastSave { get; }
    BinarySaveFormat format { get; }
    BinaryReader reader { get; }
    byte[] actualData { get; }
    ISaveFileInfo info { get; }
    IStateLoadStringMap stringMap { get; }
}
