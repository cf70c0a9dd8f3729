/*
 * Tests the two save containers: a local file whose payload is guarded by a CRC, and the cloud
 * server's save reply. GenericFileChecked writes a payload and reads it back, and rejects the file
 * after one bit is flipped. LastSaveInfo decodes the encoded save from the reply, checks its MD5
 * against the hash sent with it, and reads the metadata, dates included, whatever culture the
 * device uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ALNOMEX;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SaveFileTests
{
    public SaveFileTests() => EngineLoop.Reset();

    [Fact]
    public void CheckedFileKeepsItsPayloadAndRefusesABrokenCrc()
    {
        // A unique temporary path keeps runs from clashing.
        string path = Path.Combine(Path.GetTempPath(), "checked-" + Guid.NewGuid() + ".bin");
        var payload = new BinaryWriter(new MemoryStream());
        payload.Write("city");
        payload.Write(42);
        GenericFileChecked.SaveTo(path, payload);

        BinaryReader reader = GenericFileChecked.ReadFrom(path);
        Assert.Equal("city", reader.ReadString());
        Assert.Equal(42, reader.ReadInt32());

        byte[] bytes = File.ReadAllBytes(path);
        // Flipping one bit at offset 5 makes the stored CRC no longer match.
        bytes[5] ^= 0x40;
        File.WriteAllBytes(path, bytes);
        // By default a bad CRC throws; with false the read returns null instead.
        Assert.Throws<UnityException>(() => GenericFileChecked.ReadFrom(path));
        Assert.Null(GenericFileChecked.ReadFrom(path, false));
        File.Delete(path);
    }

    /// <summary>
    /// Builds the reply the server sends for a stored save; with a null hash it uses the MD5 of the
    /// encoded content, so the hash matches.
    /// </summary>
    static JsonObject CloudReply(byte[] save, string hash)
    {
        string content = SaveFileEncoder.Encode(save);
        return JsonObject.FromObject("{\"save_last\":{\"level\":12,\"exp\":3400,\"money\":1500,\"rubies\":25,\"pays_count\":1,"
            + "\"sessions_count\":40,\"save_date\":\"2026-12-01 10:20:30\",\"save_content\":\"" + content + "\",\"hash\":\""
            + (hash ?? Digest.MD5(content)) + "\"}}");
    }

    [Fact]
    public void CloudSaveReplyIsCheckedAndUnpacked()
    {
        // 300 copies of the 11-character text give 3300 bytes.
        byte[] save = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("city state ", 300)));

        // On a phone set to another calendar the server's date still reads as it was sent.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // In .NET, th-TH uses the Thai Buddhist calendar by default; the culture is restored
        // before the asserts run.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
        var info = new LastSaveInfo(CloudReply(save, null));
        System.Globalization.CultureInfo.CurrentCulture = culture;

        Assert.Equal(save, info.data);
        Assert.Equal(12, info.info.playerLevel);
        Assert.Equal(40, info.metadata.countSessions);
        Assert.Equal(new DateTime(2026, 12, 1, 10, 20, 30), info.info.lastChange);
        // A hash that does not match the content makes the constructor throw FormatException.
        Assert.Throws<FormatException>(() => new LastSaveInfo(CloudReply(save, Digest.MD5("other"))));
    }
}
