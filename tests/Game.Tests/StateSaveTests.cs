// The game's save path keeps DataVault, and a save with a broken CRC gives way to the backup.
// Needs first-commit files StateWriteFlow.cs, StateWriteStringMap.cs, StateWriteContext.cs, LocalSaveFile.cs,
// SaveFileInfo.cs (which needs LogMonitor.cs -> Utilities.cs), Saving.cs, StateLoadContext.cs, StreamWithOffset.cs,
// StateLoadStringMap.cs, SaveFileEncoder.cs, and DataVault, DataVaultBinaryStorage, InfoStorage, BinarySaveFormat.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StateSaveTests
{
    public StateSaveTests() => EngineLoop.Reset();

    // Writes a state the way SceneControl.SaveSceneData lays it out: vault slot, other state, vault.
    static byte[] WriteState(string scene)
    {
        // using disposes the flow once Finish has returned the bytes.
        using (var flow = new StateWriteFlow())
        {
            var bw = ((IStateWriteFlow)flow).writer;
            // PrepareSave reserves room for the vault and returns its position, and Save fills it
            // in last, after the scene string.
            long slot = DataVaultBinaryStorage.PrepareSave(bw);
            ((IStateWriteFlow)flow).WriteString(scene);
            // This value is set after the slot is reserved and still comes back on load, since the
            // vault is written when Save runs.
            DataVault.SetValue("written", true);
            DataVault.ConvertToTree();
            DataVaultBinaryStorage.Save(bw, slot);
            return flow.Finish();
        }
    }

    // Reads it back the way SceneControl.CoreLoadStateRoutine does.
    static string ReadState(IStateLoadContext context)
    {
        // PlayerPrefs are cleared first, so the "Key" value read later must come from the save.
        ALNOMEX.PlayerPrefs.Clear();
        // The format must lie in the range this reader supports.
        Assert.False(context.format > StateFormat.Last);
        Assert.True(context.format >= StateFormat.CompactActualWidgetsState);
        // The reads follow the order of the writes: the vault from its slot, then the scene
        // string, then the rest of the vault data.
        DataVaultBinaryStorage.LoadPrepared(context.reader);
        DataVault.ConvertToTree();
        string scene = context.ReadString();
        DataVaultBinaryStorage.Load(context.reader);
        return scene;
    }

    static void Commit(ISaveFileInfo file, byte[] state)
    {
        // The context is bound to the file, given the bytes, and writes them when Commit runs.
        IStateWriteContext context = new StateWriteContext(file);
        context.SetupData(state);
        context.Commit();
    }

    class BackedUpSave : LocalSaveFile
    {
        readonly string mBackup;
        public BackedUpSave(string name) : base(name) { mBackup = name + "-back"; }
        protected override string GetBackupSaveFile() => mBackup;
    }

    [Fact]
    public void SavedStateKeepsTheVault()
    {
        string name = "vault-" + Guid.NewGuid().ToString("N");
        DataVault.Clear();
        DataVault.SetValue("dailyBonus.nextDayCoinsCount", 250);
        // The Utc kind is expected to survive the save.
        DataVault.SetValue("decorAction_startTime", new DateTime(2026, 12, 1, 10, 20, 30, DateTimeKind.Utc));
        DataVault.Vault.CreateChild("holidayData").SetValue("canGiveCount", 3);
        ALNOMEX.PlayerPrefs.SetString("Key", "token-1");
        Commit(new LocalSaveFile(name), WriteState("map-1"));
        // The vault is cleared so the asserts can only see the values loaded from the file.
        DataVault.Clear();

        string scene = ReadState(StateLoadContext.GetExternalSave(name));

        Assert.Equal("map-1", scene);
        Assert.Equal(250, DataVault.GetInt32("dailyBonus.nextDayCoinsCount"));
        Assert.Equal(new DateTime(2026, 12, 1, 10, 20, 30, DateTimeKind.Utc), DataVault.GetDateTime("decorAction_startTime"));
        Assert.Equal(3, DataVault.Vault.GetChild("holidayData", true).GetInt32("canGiveCount"));
        Assert.Equal("token-1", ALNOMEX.PlayerPrefs.GetString("Key", null));
        Assert.True(DataVault.GetBoolean("written"));
        new LocalSaveFile(name).DeleteFromStorage();
    }

    [Fact]
    public void SaveWithBrokenCrcIsRefusedAndTheBackupTaken()
    {
        string name = "crc-" + Guid.NewGuid().ToString("N");
        var file = new BackedUpSave(name);
        DataVault.Clear();
        DataVault.SetValue("coins", 100);
        // There are two commits, so when the second is written the first state is still held in
        // the backup file.
        Commit(file, WriteState("first"));
        DataVault.SetValue("coins", 200);
        Commit(file, WriteState("second"));

        string path = Path.Combine(Application.persistentDataPath, name + ".dat");
        byte[] bytes = File.ReadAllBytes(path);
        // Flipping a bit in the middle breaks the CRC footer, as Check confirms.
        bytes[bytes.Length / 2] ^= 0x40;
        File.WriteAllBytes(path, bytes);
        Assert.False(BinarySaveCRC32Footer.Check(bytes));
        DataVault.Clear();

        // The broken main file is refused, so the load takes the backup: the "first" scene and 100
        // coins.
        string scene = ReadState(new StateLoadContext(new BackedUpSave(name)));

        Assert.Equal("first", scene);
        Assert.Equal(100, DataVault.GetInt32("coins"));
        new BackedUpSave(name).DeleteFromStorage();
    }
}
