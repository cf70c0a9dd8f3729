/*
 * One save file in storage: a metadata dictionary, its supported binary format, content get and
 * set as bytes, a Commit step, checks for the file and its metadata, the last save time, and
 * deletion from storage.
 */
using System;
using System.Collections.Generic;

public interface ISaveFileInfo
{
    IDictionary<string, object> metadata { get; }
    BinarySaveFormat supportedVersion { get; }

    byte[] GetSaveFileContent();
    void SetSaveFileContent(byte[] data);

    void Commit();

    bool isExists { get; }
    bool isMetadataExists { get; }
    DateTime lastSave { get; }
    void DeleteFromStorage();
}
