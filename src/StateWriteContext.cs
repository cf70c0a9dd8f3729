/*
 * Wraps state bytes in the save format and hands them to a save file: Commit adds a header in
 * front, appends a CRC32 of the payload, and commits through the ISaveFileInfo.
 */
using System.IO;
using ALNOMEX;
using UnityEngine;

public class StateWriteContext : IStateWriteContext
{
	public static readonly IStateWriteContext Context = new StateWriteContext(LocalSaveFile.Info);

	public static IStateWriteContext MakeContextForCustomSave(string fileName)
	{
		fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
		return new StateWriteContext(new LocalSaveFile(fileName));
	}

	ISaveFileInfo mInfo;
	byte[] mData;

	public StateWriteContext(ISaveFileInfo info)
	{
		mInfo = info;
	}

	public BinarySaveFormat format { get { return BinarySaveFormat.READVERSION_STATE_STRING_MAP; } }

	public void SetupData(byte[] data)
	{
		mData = data;
	}

	public void Commit()
	{
		// Null or empty data writes nothing. Because mData is cleared after a commit, a second
		// Commit without SetupData does nothing.
		if (mData.IsNullOrEmpty())
			return;

		// rude but working crc32
		var crc32 = Crc32.ComputeChecksum(mData, 0, mData.Length, 0);
		byte[] finalData;
		// Example: a 100-byte payload becomes 16 + 100 + 4 = 120 bytes.
		using (var stream = new MemoryStream(mData.Length + BinarySaveHeader.SizeOf(BinarySaveHeader.CurrentBinarySaveFormat) + BinarySaveCRC32Footer.SizeOf))
		{
			using (var writer = new BinaryWriter(stream))
			{							
				var header = new BinarySaveHeader();
				header.Save(writer);

				writer.Write(mData, 0, mData.Length);
				writer.Write(crc32);
				

				writer.Flush();
				finalData = stream.ToArray();
			}
		}

		mInfo.SetSaveFileContent(finalData);
		mData = null;

		mInfo.Commit();
	}

	public ISaveFileInfo info { get { return mInfo; } }
}
