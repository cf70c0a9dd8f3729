/*
 * Opens a save for reading. It picks the default local save, a named custom save or an exported
 * cloud save, verifies the header and CRC32, and exposes a BinaryReader over the payload along
 * with the string map. The factories return null when the save does not exist.
 */
using System;
using System.IO;
using UnityEngine;

public class StateLoadContext : IStateLoadContext
{
	public static readonly IStateLoadContext Empty = new EmptyStateLoadContext();

	// Save file read from an exported cloud save.
	public class CloudSaveFile : ISaveFileInfo
	{
		public CloudSaveFile(string pathToFile)
		{
			// File.ReadAllText throws when the file is missing, so a wrong name fails here instead
			// of returning null.
			var cloudData = File.ReadAllText(pathToFile, System.Text.Encoding.UTF8);
			mData = SaveFileEncoder.Decode(cloudData);
			mLocal = LocalSaveFile.Info;
		}
		
		public System.Collections.Generic.IDictionary<string, object> metadata
		{
			get { return mLocal.metadata; }
		}
		
		public BinarySaveFormat supportedVersion
		{
			get { return mLocal.supportedVersion; }
		}
		
		public byte[] GetSaveFileContent()
		{
			return mData ?? mLocal.GetSaveFileContent();
		}
		
		public void SetSaveFileContent(byte[] data)
		{
			mData = data;
			mLocal.SetSaveFileContent(data);
		}
		
		public void Commit()
		{
			mLocal.Commit();
			mData = null;
		}
		
		public bool isExists
		{
			get { return (mData != null) || mLocal.isExists; }
		}
		
		public bool isMetadataExists
		{
			get { return mLocal.isMetadataExists; }
		}
		
		public DateTime lastSave
		{
			get
			{
				return ((mData != null) ? DateTime.Now : mLocal.lastSave);
			}
		}
		
		public void DeleteFromStorage()
		{
			mData = null;
			mLocal.DeleteFromStorage();
		}
		
		private ISaveFileInfo mLocal;
		private byte[] mData;
	}

	public static IStateLoadContext GetLocalSave()
	{
		if (!LocalSaveFile.Info.isExists)
			return null;
		return new StateLoadContext(LocalSaveFile.Info);
	}

	public static IStateLoadContext GetExternalSave(string fileName)
	{
		fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
		var info = new LocalSaveFile(fileName);
		if (!info.isExists)
			return null;
		return new StateLoadContext(info);
	}
	
	public static IStateLoadContext GetExternalCloudSave(string fileName)
	{
		var info = new CloudSaveFile(Path.Combine(Application.persistentDataPath, fileName));
		if (!info.isExists)
			return null;
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "LoadedFromCloud.dat"), info.GetSaveFileContent());
		return new StateLoadContext(info);
	}

	public StateLoadContext(ISaveFileInfo info)
		: this(info.GetSaveFileContent(), info)
	{

	}

	protected StateLoadContext(byte[] data, ISaveFileInfo info)
	{
		mData = data;
		mInfo = info;
		// The header constructor throws on short data or wrong magic, before the CRC check runs.
		mHeader = new BinarySaveHeader(mData);
		if (!BinarySaveCRC32Footer.Check(mData))
			throw new InvalidOperationException("Bad save file data.");
		// The payload starts after the 16-byte header, and the stream is a read-only view over the
		// original array.
		var stream = new MemoryStream(data, 0, data.Length, false, true) { Position = mHeader.sizeOf };
		var wrapper = new StreamWithOffset(stream, long.MaxValue);
		mReader = new BinaryReader(wrapper);
		if (mHeader.Format >= BinarySaveFormat.READVERSION_STATE_STRING_MAP)
		{
			// The payload's first int is the string map offset that StateWriteFlow.Finish writes
			// back. After loading the map, the reader returns to position 4, the first state value
			// after that int.
			wrapper.Position = mReader.ReadInt32();
			_stringMap = new StateLoadStringMap(mReader);
			wrapper.Position = 4;
		}
	}

	public DateTime lastSave
	{
		get { return mHeader.SaveTime; }
	}

	public BinarySaveFormat format { get { return mHeader.Format; } }
	public BinaryReader reader { get { return mReader; } }
	public byte[] actualData { get { return mData; } }
	public ISaveFileInfo info { get { return mInfo; } }

	public IStateLoadStringMap stringMap { get { return _stringMap; } }

	private byte[] mData;
	private BinarySaveHeader mHeader;
	private BinaryReader mReader;
	private ISaveFileInfo mInfo;
	private StateLoadStringMap _stringMap;
}
