// DataCore. Needs the first-commit files DataCore uses (QuestManager*.cs, QuestCollection.cs,
// PromoActions.cs, MiniEvent.cs, Tutorials.cs, Buffs.cs, Technology*.cs, TerritoryData.cs, Contract.cs, GemStone.cs, GemsData.cs,
// StateWriteFlow.cs, IStateLoadContext.cs, BinarySaveFormat.cs, UnityExtension.cs, Inventory.cs, EncodedInt32.cs, Price.cs, MoneyType.cs)
// plus src/DataCore.cs; the level-up test also needs WindowsController/Prefabs (the window is only queued when SceneControl.Instance exists).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DataCoreTests : IDisposable
{
    readonly DataCore dc;

    /// <summary>
    /// xUnit makes a new instance for each test, so each one starts with a fresh model at 100 coins
    /// and 10 rubies; the empty Hashtable leaves the quest manager with no quests.
    /// </summary>
    public DataCoreTests()
    {
        EngineLoop.Reset();
        dc = new DataCore();
        dc.questManager.LoadData(new Hashtable());
        dc.coins = 100;
        dc.rubies = 10;
        dc.holidayMoney = 0;
    }

    /// <summary>
    /// Dropping the static instance keeps the static calls in the next test (UseCoins, AddRubies
    /// and so on) from reaching this model.
    /// </summary>
    public void Dispose() { DataCore.ShutdownInstance(); }

    [Fact]
    public void SpendingCoinsAndRubiesFailsWhenThePlayerHoldsTooLittle()
    {
        // 100 − 60 leaves 40.
        Assert.True(DataCore.UseCoins(60));
        Assert.Equal(40, dc.coins);
        // Too few coins: the not-enough-money window is asked for (a blank window stands in for its prefab).
        bool asked = false;
        // Any path other than the not-enough-money window resolves to null.
        Resources.PrefabResolver = (path, type) =>
        {
            if (path != "wndNotEnoughMoney") return null;
            asked = true;
            var window = new GameObject(path);
            window.AddComponent<GUIWindow>();
            return window;
        };
        // 41 is more than the 40 held, so the spend is refused and the balance stays as it was.
        Assert.False(DataCore.UseCoins(41));
        Assert.Equal(40, dc.coins);
        Assert.True(asked);

        // Spending exactly the 10 rubies held is allowed and leaves 0.
        Assert.True(DataCore.UseRubies(10));
        Assert.Equal(0, dc.rubies);
        Assert.False(DataCore.UseRubies(1));
        Assert.Equal(0, dc.rubies);

        // 0 + 5 = 5 rubies, so 5 may be spent and 6 may not.
        DataCore.AddRubies(5);
        Assert.True(DataCore.CanUseRubies(5));
        Assert.False(DataCore.CanUseRubies(6));
    }

    [Fact]
    public void LevelRisesWhenExperienceCrossesTheConfigThreshold()
    {
        // The list holds the xp for each next level: 100 reaches level 2 and 250 reaches level 3.
        dc.levelsXP = new List<int> { 100, 250 };
        dc.level = 1;
        int levelUps = 0;
        dc.LevelUp += () => levelUps++;

        dc.xp = 99;
        dc.CheckNewLevel();
        Assert.Equal(1, dc.level);

        // The threshold counts as reached when xp equals it.
        dc.xp = 100;
        dc.CheckNewLevel();
        Assert.Equal(2, dc.level);
        Assert.Equal(1, levelUps);

        // Checking again with the same xp leaves the level at 2.
        dc.CheckNewLevel();
        Assert.Equal(2, dc.level);
        // 300 is past both 100 and 250, so it maps to level 3.
        Assert.Equal(3, dc.LevelFromXp(300));
    }

    [Fact]
    public void StorageChecksAndSellingWork()
    {
        DataCore.AddProductToStorage("wheat", 3);
        DataCore.AddCollectionItemToCollectionStorage("hammer", 2);
        DataCore.AddBuildingToStorage("house", 1);
        Assert.Equal(3, dc.StorageCellsInUse());
        // Both hammers are used, then a further one is refused because none are left.
        Assert.True(DataCore.UseCollectionItem("hammer", 2));
        Assert.False(DataCore.UseCollectionItem("hammer", 1));
        Assert.True(DataCore.IsBuildingInStorage("house"));
        Assert.True(DataCore.TakeBuildingFromStorage("house"));
        Assert.False(DataCore.IsBuildingInStorage("house"));
        Assert.False(DataCore.TakeBuildingFromStorage("house"));
    }

    [Fact]
    public void RewardIsGrantedOnceOnCommitAndNotOnRollback()
    {
        // Begin only records the reward, so the coins are still 100.
        var guid = dc.RewardTransactions_Begin(new RewardItem(QItemType.Coins, 50));
        Assert.Equal(100, dc.coins);
        dc.RewardTransactions_Commit(guid);
        // A second commit of the same transaction pays nothing more: 100 + 50 = 150, not 200.
        dc.RewardTransactions_Commit(guid);
        Assert.Equal(150, dc.coins);

        var dropped = dc.RewardTransactions_Begin(new RewardItem(QItemType.Rubies, 5));
        // A rolled-back reward is gone, so CommitAll does not pay its rubies.
        dc.RewardTransactions_Rollback(dropped);
        dc.RewardTransactions_CommitAll();
        Assert.Equal(10, dc.rubies);
    }

    // The payload that StateWriteFlow.Finish returns, read from position 4 as StateLoadContext does.
    class MemoryLoadContext : IStateLoadContext
    {
        /// <summary>
        /// The whole byte array is kept for actualData while the reader starts past the first 4
        /// bytes.
        /// </summary>
        readonly byte[] data;
        readonly BinaryReader mReader;
        public MemoryLoadContext(byte[] data)
        {
            this.data = data;
            mReader = new BinaryReader(new MemoryStream(data)) ;
            mReader.BaseStream.Position = 4;
        }
        public DateTime lastSave { get { return DateTime.UtcNow; } }
        public BinarySaveFormat format { get { return (BinarySaveFormat)100; } }
        public BinaryReader reader { get { return mReader; } }
        public byte[] actualData { get { return data; } }
        /// <summary>
        /// Neither info nor a string map is provided; the load in this test runs without them.
        /// </summary>
        public ISaveFileInfo info { get { return null; } }
        public IStateLoadStringMap stringMap { get { return null; } }
    }

    [Fact]
    public void SavedAndLoadedModelKeepsItsFigures()
    {
        // These figures differ from the constructor's, so matching values after the load must come
        // from the save.
        dc.xp = 1234; dc.level = 4; dc.ecology = 17; dc.coins = 555; dc.rubies = 33; dc.holidayMoney = 7;
        dc.availibleStorageCells = 60;
        DataCore.AddProductToStorage("wheat", 3);
        DataCore.AddCollectionItemToCollectionStorage("hammer", 2);
        DataCore.AddBuildingToStorage("house", 2);
        dc.newBuildingsKeys.Add("tower");
        // A contract with a reward of 200 and 1000 seconds to run.
        dc.Contract = new Contract(200, 1000);

        byte[] data;
        using (var flow = new StateWriteFlow())
        {
            // Save reports success through its return value, and Finish hands back the written
            // bytes.
            Assert.True(dc.Save(flow));
            data = flow.Finish();
        }

        // The saving model is shut down so the new DataCore becomes the instance the load fills.
        DataCore.ShutdownInstance();
        var loaded = new DataCore();
        loaded.questManager.LoadData(new Hashtable());
        // The game loads the model from SceneControl's load routine, after coreTime.OnLoad (the
        // buffs and the contract subtract the time spent offline: here 10 minutes), so the scene object is there as in the game.
        var context = new MemoryLoadContext(data);
        // The scene object is made before Load, and its coreTime records the last save as ten
        // minutes, or 600 seconds, ago.
        var scene = new GameObject("GameScene").AddComponent<SceneControl>();
        scene.coreTime.OnLoad(DateTime.Now.AddMinutes(-10));
        loaded.Load(context);

        Assert.Equal(1234, loaded.xp);
        Assert.Equal(4, loaded.level);
        Assert.Equal(17, loaded.ecology);
        Assert.Equal(555, loaded.coins);
        Assert.Equal(33, loaded.rubies);
        Assert.Equal(7, loaded.holidayMoney);
        Assert.Equal(60, (int)loaded.availibleStorageCells);
        Assert.Equal(3, loaded.productStorage["wheat"]);
        Assert.Equal(2, loaded.collectionStorage["hammer"]);
        Assert.Equal(2, loaded.buildingStorage["house"]);
        Assert.Contains("tower", loaded.newBuildingsKeys);
        Assert.Equal(200, loaded.Contract.Reward);
        // The lower bound leaves room for a second to pass while the test runs.
        Assert.InRange(loaded.Contract.SecondsLeft, 399, 400); // its 1000 s less the 600 s the game was off
    }
}
