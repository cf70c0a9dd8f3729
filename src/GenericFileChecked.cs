/*
 * Reads and writes a checked binary format: a 4-byte magic header, then the payload, then a CRC32
 * of the payload. SaveTo builds this layout from a writer backed by a MemoryStream. Both ReadFrom
 * overloads verify it and return a reader positioned just past the header; when canThrow is false,
 * a failure returns null instead of throwing.
 */
using System;
using System.IO;
using ALNOMEX;
using UnityEngine;

static class GenericFileChecked
{
    const int PatternHeader = 12345;

    public static BinaryReader ReadFrom(string FileName, bool canThrow = true, uint magic = PatternHeader)
    {
        BinaryReader reader = null;
        var success = false;
        if (File.Exists(FileName))
        {
            var fileContent = File.ReadAllBytes(FileName);
            reader = ReadFrom(fileContent, canThrow, magic);
            success = reader != null;
        }
        if (!success && canThrow) throw new UnityException("Load error");
        return reader;
    }

    public static BinaryReader ReadFrom(byte[] fileContent, bool canThrow = true, uint magic = PatternHeader)
    {
        BinaryReader reader = null;
        var success = false;
        // The header and checksum take 8 bytes, so at least one payload byte is needed; an 8-byte
        // file is rejected.
        if (fileContent.Length > 8)
        {
            var header = BitConverter.ToUInt32(fileContent, 0);
            if (header == magic)
            {
                var checksum = BitConverter.ToUInt32(fileContent, fileContent.Length - 4);
                var c = 4;
                // Covers the bytes from offset 4 up to the trailing checksum; for a 20-byte file,
                // that is bytes 4 to 15.
                var cs = Crc32.ComputeChecksum(fileContent, c, fileContent.Length - c - 4, 0);
                var isValidFile = cs == checksum;
                if (isValidFile)
                {
                    reader = new BinaryReader(new MemoryStream(fileContent));
                    // Skips the header; the trailing checksum bytes stay in the stream after the
                    // payload.
                    reader.ReadInt32();
                    success = true;
                }
            }
        }
        if (!success && canThrow) throw new UnityException("Load error");
        return reader;
    }


    public static void SaveTo(string FileName, BinaryWriter Writer, uint magic = PatternHeader)
    {
        using (var cfWriter = new BinaryWriter(new FileStream(FileName, FileMode.Create)))
        {
            var stream = Writer.BaseStream as MemoryStream;
            // GetBuffer can be longer than the data written, so the explicit stream Length limits
            // both the checksum and the copy.
            var bytesContent = stream.GetBuffer();
            var checkSum = Crc32.ComputeChecksum(bytesContent, 0, (int) stream.Length, 0);
            cfWriter.Write(magic);
            cfWriter.Write(bytesContent, 0, (int) stream.Length);
            cfWriter.Write(checkSum);
        }
    }
}
