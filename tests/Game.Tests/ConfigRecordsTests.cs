// Needs (first-commit code): CoalescedConfig.cs's plist shape via stubs/PList/PListManager.cs, TaskData.cs, QuestExtensions.cs,
// QuestManager*.cs, IQuestData.cs, QItemType.cs, StringConverter.cs, ABTester.cs, Localize.cs; the CanRun test also needs
// DataCore (Instance, level, gemsOFF) and QuestManager.LoadData.
using System;
using System.Collections;
using System.Linq;
using Xunit;

/// <summary>
/// Classes in the "Engine" collection run one at a time under xUnit, which these tests need because
/// they share static engine state and DataCore.Instance.
/// </summary>
[Collection("Engine")]
public class ConfigRecordsTests
{
    /// <summary>
    /// A small config with two buildings, one product, two quests and one task, its numbers picked
    /// for the assertions below; numbers held in arrays are written as strings and parsed into ints
    /// by the readers.
    /// </summary>
    const string Plist = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<plist version=""1.0""><dict>
 <key>Buildings</key><dict>
  <key>house1</key><dict>
   <key>Type</key><string>RESIDENCE</string><key>MinLevel</key><integer>1</integer>
   <key>CostGameMoney</key><integer>100</integer><key>Upgrades</key><array><string>0</string><string>250</string></array>
   <key>UpgradesLvl</key><array><string>1</string><string>3</string></array>
   <key>EarnSilverProduction</key><array><string>12</string></array><key>BuildingTime</key><string>00:05:00</string>
   <key>Items</key><array><string>nails</string></array>
  </dict>
  <key>bakery</key><dict>
   <key>Type</key><string>PRODUCTION</string><key>MinLevel</key><integer>2</integer><key>CostRealMoney</key><integer>5</integer>
   <key>Productions</key><array><string>bread</string></array>
  </dict>
 </dict>
 <key>Products</key><dict>
  <key>bread</key><dict><key>Image</key><string>bread.png</string><key>BuildingTime</key><integer>120</integer>
   <key>EarnGameMoney</key><integer>30</integer><key>CostGameMoney</key><integer>10</integer></dict>
 </dict>
 <key>Quests</key><dict>
  <key>l1q1</key><dict><key>Level</key><integer>1</integer><key>LevelEnd</key><integer>5</integer>
   <key>EarnExp</key><integer>20</integer><key>EarnGameMoney</key><integer>50</integer>
   <key>Tasks</key><array><string>build_house</string></array></dict>
  <key>l9q1</key><dict><key>Level</key><integer>9</integer><key>Root</key><string>l1q1</string>
   <key>Tasks</key><array><string>build_house</string></array></dict>
 </dict>
 <key>Tasks</key><dict>
  <key>build_house</key><dict><key>Type</key><string>build</string><key>DestID</key><string>house1</string>
   <key>Count</key><integer>1</integer><key>Image</key><string>house1</string></dict>
 </dict>
</dict></plist>";

    /// <summary>
    /// Parse asserts success, so a broken constant fails here and not later as a missing key.
    /// </summary>
    static Hashtable Parse()
    {
        var table = new Hashtable();
        Assert.True(PListManager.ParsePListFileFromText(Plist, ref table));
        return table;
    }

    [Fact]
    public void BuildingsProductsAndQuestsParseIntoTheRecordsTheCallersRead()
    {
        var plist = Parse();
        var buildings = BuildingData.ParseBuildings(plist);
        Assert.Equal(2, buildings.Count);
        var house = buildings["house1"];
        Assert.Equal(BuildingTypeEnum.RESIDENCE, house.BuildType);
        // The BuildingTime string "00:05:00" is read as 5 × 60 = 300 seconds.
        Assert.Equal(300, house.BuildingTime);
        Assert.Equal(2, house.Upgrades.Count);
        // With Upgrades {0, 250}, asking for level 0 gives 250, the entry of the level it leads
        // to.
        Assert.Equal(250, house.upgradeGameMoney(0));          // GUIWndResidenceInfo: price of level 0 -> 1
        Assert.Equal(3, house.UpgradesLvl[1]);
        Assert.Equal(12, house.EarnSilverProduction[0]);       // WndStoreDetails / Utilities.BuildRentCoinsProfit
        Assert.Equal(new[] { "nails" }, house.Items);
        // house1 has only CostGameMoney, so its price is in coins; bakery has only CostRealMoney,
        // so its price is in rubies.
        Assert.True(house.GetBuildPrice().IsCoins());
        var bakery = buildings["bakery"];
        Assert.True(bakery.GetBuildPrice().IsRubies());      // GUIWndStore / GUIWndBuildGroupSel show this price
        Assert.Contains("bread", bakery.Productions);          // GameplayUtilities.BuildingAbleToProduce

        var products = ProductData.ParseProducts(plist);
        var bread = products["bread"];
        // The config's "bread.png" comes back without its extension.
        Assert.Equal("bread", bread.Image);
        Assert.Equal(120, bread.BuildingTime);
        // The product's EarnGameMoney 30 is its sell price, so the profit is 30 − 10 = 20.
        Assert.Equal(20, bread.getSellPrice() - bread.CostGameMoney); // UseUnusedProduction profit
        Assert.Equal(1, bread.ProductMaxOrder(0));
        Assert.False(bread.IsComplex());

        var quests = QuestData.ParseQuests(plist);
        Assert.Equal(2, quests.Count);
        var q = quests["l1q1"];
        Assert.Equal(1, q.level);
        Assert.Equal(5, q.levelEnd);
        Assert.Equal(20, q.earnExp);
        Assert.Equal(new[] { "build_house" }, q.tasks);
        // The quest's EarnGameMoney 50 becomes a coin reward with count 50.
        Assert.Equal(QItemType.Coins, q.reward.type);          // FixReward: the coins are the reward QuestSlot shows
        Assert.Equal(50, q.reward.count);
        Assert.Equal("l1q1", quests["l9q1"].root);             // QuestManager.Init_questChildrenNames groups by root
        // Clone copies the tasks list, so adding to the clone leaves the original with its one
        // task.
        var clone = q.Clone();
        clone.tasks.Add("x");
        Assert.Single(q.tasks);
    }

    [Fact]
    public void QuestDataAndRewardSurviveStoreAndRestore()
    {
        var q = QuestData.ParseQuests(Parse())["l1q1"];
        var storage = new InfoStorage();
        q.Store(storage);
        // This constructor reads back what Store wrote into the InfoStorage.
        var copy = new QuestData(storage);
        Assert.Equal(q.name, copy.name);
        Assert.Equal(q.levelEnd, copy.levelEnd);
        Assert.Equal(q.tasks, copy.tasks);
        Assert.Equal(q.reward.count, copy.reward.count);
        // l1q1 has no end date in the config, and the restored copy reports DateTime.MaxValue.
        Assert.Equal(DateTime.MaxValue, copy.dateEnd);
    }

    [Fact]
    public void AQuestWhoseLevelIsNotReachedDoesNotRun()
    {
        // Needs DataCore: a fresh game at level 1 with this config loaded into its QuestManager.
        var plist = Parse();
        // As the game's start-up does: the framework (its social manager and providers) is set up
        // first (the rules class's SetupFramework), then a new DataCore is made.
        if (Core.SocialManager == null)
            UnityEngine.ScriptableObject.CreateInstance<AquapolisGameRules>().SetupFramework();
        // The constructor sets DataCore.Instance, which the next line reads.
        new DataCore();
        var manager = DataCore.Instance.questManager;
        // The quests are loaded before the level is set, so CanRun sees both the loaded quests and
        // level 1.
        manager.LoadData(plist);
        DataCore.Instance.level = 1;
        Assert.True(manager.questDatas["l1q1"].CanRun(manager));
        // l9q1 needs level 9 and the player is at 1, so it is refused.
        Assert.False(manager.questDatas["l9q1"].CanRun(manager));
    }
}
