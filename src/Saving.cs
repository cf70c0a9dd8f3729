/*
 * Defines the binary save layout: a 16-byte header (magic, format, save time), then the payload,
 * then a 4-byte CRC32 footer computed over the payload alone. BinarySaveHeader writes and parses
 * the header, and BinarySaveCRC32Footer verifies the footer of a file or buffer. StateExtension
 * writes or reads strings either as ids from a string map or inline. EmptyStateLoadContext is a
 * load context whose members all throw.
 */
using System;
using System.IO;
using ALNOMEX;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// This is header of save file.
/// </summary>
public class BinarySaveHeader
{
	public const uint SaveFileMagic = 0x471a85;
	public const BinarySaveFormat CurrentBinarySaveFormat = BinarySaveFormat.READVERSION_STATE_STRING_MAP;

	public readonly uint Magic = SaveFileMagic;
	public readonly BinarySaveFormat Format = CurrentBinarySaveFormat;
	public readonly DateTime SaveTime = DateTime.Now;
	public readonly int StringMapOffset = 0;

	public BinarySaveHeader() { }

	/// <summary>
	/// Read common parts of save file header.
	/// </summary>
	/// <param name="reader"></param>
	public BinarySaveHeader(BinaryReader reader)
	{
		Magic = reader.ReadUInt32();
		if (Magic != SaveFileMagic)
			ThrowBadFileFormat();
		Format = (BinarySaveFormat)reader.ReadInt32();
		SaveTime = DateTime.FromBinary(reader.ReadInt64());

		if (Format >= BinarySaveFormat.READVERSION_STATE_STRING_MAP)
		{
			StringMapOffset = reader.ReadInt32();
			reader.ReadInt32(); // reserved
			reader.ReadInt32(); // reserved
		}		
	}

	/// <summary>
	/// Parses from a byte array, throwing InvalidOperationException when fewer than 16 bytes remain
	/// past offset or the magic differs.
	/// </summary>
	public BinarySaveHeader(byte[] data, int offset = 0)
	{
		Magic = SaveFileMagic;
		Format = CurrentBinarySaveFormat;
		SaveTime = DateTime.Now;

		int len = data.Length - offset;
		if (len < sizeOf)
			ThrowBadFileFormat();
		Magic = data.ReadUInt32(ref offset);
		if (Magic != SaveFileMagic)
			ThrowBadFileFormat();
		Format = (BinarySaveFormat)data.ReadInt32(ref offset);
		SaveTime = DateTime.FromBinary(data.ReadInt64(ref offset));
	}

	public static int SizeOf(BinarySaveFormat format)
	{
		// Magic (4) plus format (4) plus DateTime as Int64 (8) gives 16 bytes for every format.
		int sizeOf = 4 + 4 + 8 /*datetime*/;
		return sizeOf;
	}

	public static int SizeOf(byte[] sourceData, int offset = 0)
	{
		return SizeOf(CurrentBinarySaveFormat);
	}

	public int sizeOf { get { return SizeOf(Format); } }

	/// <summary>
	/// Save prepared header to stream.
	/// </summary>
	/// <param name="writer"></param>
	public void Save(BinaryWriter writer)
	{
		writer.Write(SaveFileMagic);
		writer.Write((int)Format);
		// The time written is the moment of writing, not the SaveTime field.
		writer.Write(DateTime.Now.ToBinary());
	}

	public void Save(byte[] data, int offset = 0)
	{
		offset += BitConverterExtensions.Write(SaveFileMagic, data, offset);
		offset += BitConverterExtensions.Write((int)Format, data, offset);
		offset += BitConverterExtensions.Write(DateTime.Now.ToBinary(), data, offset);
	}

	void ThrowBadFileFormat()
	{
		throw new InvalidOperationException("Bad save file format.");
	}
}

/// <summary>
/// Save file footer.
/// </summary>
public struct BinarySaveCRC32Footer
{
	public const int SizeOf = 4;

	public static bool Check(string path)
	{
		if (path.IsNullOrEmpty())
			return false;
		if (!File.Exists(path))
			return false;
		byte[] bytes = null;
		try
		{
			bytes = File.ReadAllBytes(path);
		}
		catch
		{

		}
		if (bytes == null)
			return false;
		return Check(bytes);
	}

	public static bool Check(byte[] data)
	{
		int len = data.Length;
		int headerSize = BinarySaveHeader.SizeOf(data);
		// At least one payload byte is required, so a 20-byte buffer (16 header plus 4 CRC) is
		// rejected.
		if (len - headerSize - BinarySaveCRC32Footer.SizeOf <= 0)
			return false;

		int crc32Index = len - BinarySaveCRC32Footer.SizeOf;
		var crcValue = data.ReadUInt32(ref crc32Index);
		
		// Example: for 120 bytes, the CRC covers bytes 16 to 115 (100 bytes) and is compared with
		// the uint stored at index 116.
		var calc = Crc32.ComputeChecksum(data, headerSize, len - headerSize - BinarySaveCRC32Footer.SizeOf, 0);

		return calc == crcValue;
	}
}

public sealed class EmptyStateLoadContext : IStateLoadContext
{	
	public DateTime lastSave { get { throw new NotSupportedException(); } }
	public BinarySaveFormat format { get { throw new NotSupportedException(); } }
	public BinaryReader reader { get { throw new NotSupportedException(); } }
	public byte[] actualData { get { throw new NotSupportedException(); } }
	public ISaveFileInfo info { get { throw new NotSupportedException(); } }
	public IStateLoadStringMap stringMap { get { throw new NotSupportedException(); } }
}

public static class StateExtension
{
	/// <summary>
	/// Writes an int id when the flow has a string map and a length-prefixed string otherwise.
	/// ReadString must see the same map presence to stay aligned.
	/// </summary>
	public static void WriteString(this IStateWriteFlow flow, string value)
	{
		var map = flow.stringMap;
		if (map != null)
		{
			var sid = map.GetStringId(value);
			flow.writer.Write(sid.id);
		}
		else
		{
			flow.writer.Write(value);
		}
	}

	public static string ReadString(this IStateLoadContext context)
	{
		var map = context.stringMap;
		if (map != null)
		{
			int id = context.reader.ReadInt32();
			var sid = map.GetStringId(id);
			return sid.value;
		}
		else
		{
			return context.reader.ReadString();
		}			
	}

	public static string ChooseName(this IInfoStorage info, string name, string altName)
	{
		return info.Contains(name) ? name : altName;
	}
}
