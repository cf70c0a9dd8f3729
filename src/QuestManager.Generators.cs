// The mini quest generators that QuestManager.Quests.cs/.GeneratorsAndTasks.cs name but do not hold, and the missing halves of two of them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class QuestManager
{
    abstract partial class MiniQuestGenerator
    {
        // Coin rewards are multiplied by MAX_AUTOQUEST_COUNT in price group "b", as in the generators of QuestManager.GeneratorsAndTasks.cs.
        protected static int PriceFactor()
        {
            return ABTester.GetValue("price").ToLower().Equals("b") ? MAX_AUTOQUEST_COUNT : 1;
        }

        // A quest for up to three of the service tiles on the map now that match (flowers, garbage heaps); none, none.
        protected AutoQuestData GenerateForServiceTiles(Func<ITileBuilding, bool> match)
        {
            if (!TryTriggerMiniQuest())
                return null;
            int tiles = Render.Getlayer_Buildings().FindTiles<ITileBuilding>(t => t.BuildType == BuildingTypeEnum.SERVICE && match(t)).Count();
            if (tiles == 0)
                return null;
            int count = UnityEngine.Random.Range(1, Mathf.Min(3, tiles) + 1);
            return GenerateMiniQuest(this.manager, string.Empty, count, 3600, DataCore.Instance.level * 2 * count * PriceFactor());
        }

        // Products the player can make now: the technology is learned and a building that makes them stands on the map.
        protected static List<ProductData> ProducibleProducts()
        {
            var core = DataCore.Instance;
            var made = new HashSet<string>(Render.Getlayer_Buildings().AllTiles
                .Where(t => t.BuildData != null && t.BuildData.Productions != null).SelectMany(t => t.BuildData.Productions));
            return core.productData.Values.Where(p =>
                string.IsNullOrEmpty(p.HolidayName) &&
                made.Contains(p.Name) &&
                core.CanProduseProductByTech(p.Name)).ToList();
        }

        //---------------------------------------------------------
        public partial class ReachMaxHappiness
        {
            public ReachMaxHappiness(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestReachMaxHappiness; } }

            public override float dropFactor { get { return DataCore.Instance.aqHappyMaxDropFactor; } }

            public override int priority { get { return 3; } }

            public override AutoQuestData Generate()
            {
                if (TryTriggerMiniQuest() && Tutorial.HappyTutorialFinished)
                {
                    string destBuildId = GetResidenceId();
                    if (destBuildId != null)
                    {
                        // Raising a half-unhappy home to full happiness is worth 5 coins per level.
                        int gameMoney = DataCore.Instance.level * 5 * PriceFactor();
                        return GenerateMiniQuest(this.manager, destBuildId, 1, 2 * 3600, gameMoney);
                    }
                }
                return null;
            }
        }

        //---------------------------------------------------------
        public partial class ReachAndSellProductObsolete
        {
            // The older production quest: one product the player can make, 1 to 3 of them, paid at the sell price.
            public override AutoQuestData Generate()
            {
                if (!TryTriggerMiniQuest())
                    return null;
                List<ProductData> products = ProducibleProducts();
                products.RemoveAll(p => IsMiniQuestExist(taskType, id => id == p.Name));
                ProductData product;
                if (!products.TryGetRandomElement(out product))
                    return null;
                int count = UnityEngine.Random.Range(1, 4);
                int timer = Mathf.Max(3600, product.BuildingTime * count * 2);
                return GenerateMiniQuest(this.manager, product.Name, count, timer, Mathf.Max(1, product.getSellPrice() * count));
            }
        }

        //---------------------------------------------------------
        public class ReachAndSellProductN : QuestManager.MiniQuestGenerator
        {
            public ReachAndSellProductN(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestReachAndSellProduct; } }

            public override float dropFactor { get { return DataCore.Instance.aqSellDropFactor; } }

            public override int priority { get { return 1; } }

            // How many production quests may run at once grows with the level (productionMiniQuestsPerLevel, by level).
            public override int maxCount
            {
                get
                {
                    int[] perLevel = DataCore.Instance.productionMiniQuestsPerLevel;
                    if (perLevel == null || perLevel.Length == 0)
                        return 1;
                    return perLevel[Mathf.Clamp(DataCore.Instance.level, 0, perLevel.Length - 1)];
                }
            }

            public override AutoQuestData Generate()
            {
                if (!TryTriggerMiniQuest())
                    return null;

                // One product with no running quest for it (a cancelled order due for a new one, which this makes, holds none:
                // it counts as no quest, as in TryTriggerMiniQuest), 2 to 5 items; the time allowed is the production time
                // times productionQuestTimeMultiplier (at least an hour), the reward the sale price of the items.
                List<ProductData> products = ProducibleProducts();
                products.RemoveAll(p => manager.quests.Any(q => q.isMiniQuest && !q.CanBeRegen() && q.tasks[0].type == taskType && q.tasks[0].destID == p.Name));
                ProductData product;
                if (!products.TryGetRandomElement(out product))
                    return null;

                int count = UnityEngine.Random.Range(2, 6);
                int timer = Mathf.Max(3600, Mathf.RoundToInt(product.BuildingTime * count * DataCore.Instance.productionQuestTimeMultiplier));
                int gameMoney = Mathf.Max(DataCore.Instance.level * 3 * PriceFactor(), product.getSellPrice() * count);
                return GenerateMiniQuest(this.manager, product.Name, count, timer, gameMoney);
            }
        }

        //---------------------------------------------------------
        public class CollectFlower : QuestManager.MiniQuestGenerator
        {
            public CollectFlower(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestCollectFlower; } }

            public override float dropFactor { get { return DataCore.Instance.aqCollectFlowersDropFactor; } }

            public override int priority { get { return 5; } }

            public override AutoQuestData Generate()
            {
                return GenerateForServiceTiles(t => t.IsFlower);
            }
        }

        //---------------------------------------------------------
        public class DestroyGarbage : QuestManager.MiniQuestGenerator
        {
            public DestroyGarbage(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestDestroyGarbage; } }

            public override float dropFactor { get { return DataCore.Instance.aqDestroyGarbageDropFactor; } }

            public override int priority { get { return 5; } }

            public override AutoQuestData Generate()
            {
                return GenerateForServiceTiles(t => t.IsGarbage);
            }
        }

        //---------------------------------------------------------
        public class UpgradeHouse : QuestManager.MiniQuestGenerator
        {
            public UpgradeHouse(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestUpgradeHouse; } }

            public override float dropFactor { get { return DataCore.Instance.aqUpgradeHouseDropFactor; } }

            public override int priority { get { return 2; } }

            // Homes that can take their next upgrade now (one is left, the level allows it), not already the target of a quest (but except).
            public IEnumerable<ITileBuilding> GetCandidates(IQuest except = null)
            {
                foreach (var tile in Render.Getlayer_Buildings().AllTiles)
                {
                    var building = tile as ITileBuilding;
                    if (building == null || building.BuildType != BuildingTypeEnum.RESIDENCE || building.IsConstructingOrUpgrading)
                        continue;
                    var data = building.BuildData;
                    if (data == null || building.Level + 1 >= data.Upgrades.Count)
                        continue;
                    if (building.Level + 1 < data.UpgradesLvl.Count && data.UpgradesLvl[building.Level + 1] > DataCore.Instance.level)
                        continue;
                    if (DataCore.Instance.questManager.quests.Exists(q => q != except && (object)q.ArrowTarget == (object)building))
                        continue;
                    yield return building;
                }
            }

            public override AutoQuestData Generate()
            {
                if (!TryTriggerMiniQuest())
                    return null;
                List<ITileBuilding> candidates = new List<ITileBuilding>(GetCandidates());
                candidates.RemoveAll(b => IsMiniQuestExist(taskType, id => b.CheckId(id)));
                ITileBuilding tile;
                if (!candidates.TryGetRandomElement(out tile))
                    return null;
                // A tenth of the upgrade's coin price comes back, at least 3 coins per level.
                int gameMoney = Mathf.Max(DataCore.Instance.level * 3 * PriceFactor(), tile.BuildData.upgradeGameMoney(tile.Level) / 10);
                return GenerateMiniQuest(this.manager, tile.id, 1, Mathf.Max(3 * 3600, tile.BuildData.UpgradeTime * 2), gameMoney);
            }
        }

        //---------------------------------------------------------
        public class ClickToComplete : QuestManager.MiniQuestGenerator
        {
            public ClickToComplete(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestClickToComplete; } }

            public override float dropFactor { get { return DataCore.Instance.aqClickDropFactor; } }

            public override int priority { get { return 6; } }

            public override AutoQuestData Generate()
            {
                if (!TryTriggerMiniQuest())
                    return null;
                return GenerateMiniQuest(this.manager, string.Empty, 1, 3600, DataCore.Instance.level * PriceFactor());
            }
        }

        //---------------------------------------------------------
        public class MakeProfitFromBusiness : QuestManager.MiniQuestGenerator
        {
            public MakeProfitFromBusiness(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestMakeProfitFromBusiness; } }

            public override float dropFactor { get { return DataCore.Instance.aqProfitFromBusinessDropFactor; } }

            public override int priority { get { return 4; } }

            public override AutoQuestData Generate()
            {
                if (!TryTriggerMiniQuest() || DataCore.Instance.level < DataCore.Instance.minBusinessBuildingLevel)
                    return null;
                // A business of a kind that stands on the map and has no running quest; the mini quest data is the one
                // whose name starts with the business's name (ObjectByType matches this type by name prefix).
                var names = new HashSet<string>(Render.Getlayer_Buildings().FindTiles<ITileBuilding>(t => t.BuildType == BuildingTypeEnum.BUSINESS && !t.IsConstructingOrUpgrading).Select(t => t.Name));
                List<string> candidates = names.Where(n => !IsMiniQuestExist(taskType, id => id == n)).ToList();
                string business;
                if (!candidates.TryGetRandomElement(out business))
                    return null;
                int count = UnityEngine.Random.Range(1, 4);
                BuildingData data;
                int perCollect = DataCore.Instance.buildData.TryGetValue(business, out data) ? data.HappinessProfit : 0;
                int gameMoney = Mathf.Max(DataCore.Instance.level * 3 * PriceFactor(), perCollect * count);
                return GenerateMiniQuest(this.manager, business, count, Mathf.Max(3600, data != null ? data.HappinessTimeProfit * count * 2 : 3600), gameMoney);
            }
        }
    }
}
