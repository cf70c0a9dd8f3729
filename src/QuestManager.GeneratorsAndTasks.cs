/*
 * Builds the automatic mini quests and holds the task, save and bookkeeping types the quest
 * manager uses. Each generator nested in MiniQuestGenerator reports a task type, a drop factor and
 * sometimes a priority. Its Generate either returns null or passes a destination id, a target
 * count, a duration and a reward to the shared GenerateMiniQuest. Most generators first pass a
 * TryTriggerMiniQuest roll, and the eco and video ones also refuse while a quest of their own kind
 * is active. BaseTask and BaseQuest track progress, visibility and timers and report changes
 * through the manager. SaveContext flattens a quest into a binary record whose write order Load
 * must mirror.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;


using DateTime = System.DateTime;

using eState = QuestManager.eState;

public partial class QuestManager
{
    abstract partial class MiniQuestGenerator
    {
        //---------------------------------------------------------
        public partial class ReachMaxHappiness : QuestManager.MiniQuestGenerator
        {

            /// <summary>
            /// Yields residences with happiness at or below 0.5 that are not being built or
            /// upgraded and that no quest already points its arrow at. The quest passed as except
            /// is ignored in that check, so a quest can look for a new target without excluding its
            /// own current one.
            /// </summary>
            public IEnumerable<ITileBuilding> GetCandidates(IQuest except = null)
            {
                foreach (var tile in Render.Getlayer_Buildings().AllTiles)
                {
                    var building = (ITileBuilding)tile;

                    // The two sides are compared as object, so this is a reference comparison:
                    // only the very same building instance counts as already targeted.
                    if(building != null && building.BuildType == BuildingTypeEnum.RESIDENCE && building.Happiness <= 0.5f && !building.IsConstructingOrUpgrading &&
                        !DataCore.Instance.questManager.quests.Exists(q => q != except && (object)q.ArrowTarget == (object)building))
                    {
                        yield return building;
                    }
                }
            }

            /// <summary>
            /// Copies the lazy candidate sequence into a list so that one random pick can be made.
            /// It returns null when no residence qualifies, and callers treat that as nothing to
            /// generate.
            /// </summary>
            private string GetResidenceId()
            {
                List<ITileBuilding> candidates = new List<ITileBuilding>(GetCandidates());
                ITileBuilding tile;
                bool res = candidates.TryGetRandomElement(out tile);
                if(res)
                {
                    return tile.id;
                }
                return null;
            }
        }
        //---------------------------------------------------------
        public class ReachAnyHappiness : QuestManager.MiniQuestGenerator
        {

            /// <summary>
            /// Generates a quest to raise any happiness in a residence whose happiness is
            /// effectively zero. It uses priority 4, below the video quest's 5.
            /// </summary>
            public ReachAnyHappiness(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestReachAnyHappiness; } }

            public override float dropFactor { get { return DataCore.Instance.aqHappyAnyDropFactor; } }

            public override int priority { get { return 4; } }

            /// <summary>
            /// Needs both the trigger roll and a finished happiness tutorial. With no
            /// zero-happiness residence it still returns null after the roll.
            /// </summary>
            public override AutoQuestData Generate()
            {
                if (TryTriggerMiniQuest() && Tutorial.HappyTutorialFinished)
                {
                    string destBuildId = GetResidenceId();
                    if (destBuildId != null)
                    {
                        // One hour, since GenerateRange passes hours times 3600 in this same
                        // argument.
                        int duration = 3600;
                        // The reward is level times 3, multiplied by MAX_AUTOQUEST_COUNT when the
                        // "price" A/B value is "b" in any letter case. For example, level 10 gives
                        // 30 in the default group, or 30 times MAX_AUTOQUEST_COUNT in group "b".
                        int gameMoney = DataCore.Instance.level * 3* (ABTester.GetValue("price").ToLower().Equals("b") ? MAX_AUTOQUEST_COUNT : 1);

                        return GenerateMiniQuest(this.manager, destBuildId, 1, duration, gameMoney);
                    }
                }

                return null;
            }

            /// <summary>
            /// Same filter as the max-happiness variant, but the threshold is 0.001, so only
            /// residences at practically zero happiness qualify.
            /// </summary>
            public IEnumerable<ITileBuilding> GetCandidates(IQuest except = null)
            {
                foreach (var tile in Render.Getlayer_Buildings().AllTiles)
                {
                    var building = (ITileBuilding)tile;

                    if (building != null && building.BuildType == BuildingTypeEnum.RESIDENCE && building.Happiness <= 0.001f && !building.IsConstructingOrUpgrading &&
                        !DataCore.Instance.questManager.quests.Exists(q => q != except && (object)q.ArrowTarget == (object)building))
                    {
                        yield return building;
                    }
                }
            }

            /// <summary>
            /// Picks one random qualifying residence id, or null when the candidate list is empty.
            /// </summary>
            private string GetResidenceId()
            {
                List<ITileBuilding> candidates = new List<ITileBuilding>(GetCandidates());
                ITileBuilding tile;
                bool res = candidates.TryGetRandomElement(out tile);
                if (res)
                {
                    return tile.id;
                }
                return null;
            }
        }
        //---------------------------------------------------------
        public class UseUnusedProductionObsolete : QuestManager.MiniQuestGenerator
        {
            /// <summary>
            /// Generates a quest to make a product that a production building has not produced
            /// since the previous session began.
            /// </summary>
            public UseUnusedProductionObsolete(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestUseUnusedProduction; } }

            public override float dropFactor { get { return DataCore.Instance.aqMQUnusedProduction; } }

            /// <summary>
            /// Generation is skipped on the manager's initial tick, so no quest comes from the
            /// state at load time.
            /// </summary>
            public override AutoQuestData Generate()
            {
                if (manager.initialTick){
                    ALNOMEX.Log.Write("GenerateMiniQuestUseUnusedProduction", "Initial tick, skip generation.");
                    return null;
                }

                if (TryTriggerMiniQuest())
                {
                    string product = FindProduct();
                    if (product != null)
                    {
                        // The duration is twice the estimated time to make the missing
                        // ingredients, but never below 900 (15 minutes). An estimate of 600 gives
                        // 1200, and an estimate of 300 gives 900.
                        int duration = System.Math.Max(15 * 60, CalcMiniQuestUseUnusedProductionDuration(product) * 2);
                        // The reward is the larger of the level-based base and half the product's
                        // profit. At level 10 with profit 100, max(30, 50) gives 50 in the default
                        // price group.
                        int gameMoney = System.Math.Max(DataCore.Instance.level * 3 * (ABTester.GetValue("price").ToLower().Equals("b") ? MAX_AUTOQUEST_COUNT : 1), CalcMiniQuestUseUnusedProductionProfit(product) / 2);

                        return GenerateMiniQuest(this.manager, product, 1, duration, gameMoney);
                    }
                }

                return null;
            }

            /// <summary>
            /// Finds an unused production building and one product it could be asked to make. It
            /// returns null when there was no previous session or when no building or product
            /// qualifies.
            /// </summary>
            private string FindProduct()
            {
                // A default DateTime means no previous session was ever stored, so there is no
                // period against which to judge a building unused.
                DateTime prevSessionStart = DataVault.GetDateTime("session.prev.start", new DateTime());
                if (prevSessionStart == new DateTime()) return null;

                int minimalTimeSinceLastProductInMinutes = DataCore.Instance.aqMQUnusedProductionMinutesSinceLastProduct;

                // Only when time runs at normal speed (a time scale under 90) is the session start
                // clamped back. With 30 minutes configured and a session that began 10 minutes
                // ago, the cutoff moves to 30 minutes ago, so a building idle for just a few
                // minutes is not yet picked.
                if (Time.timeScale < 90)
                {
                    
                    var minLastProduction = DateTime.UtcNow.AddMinutes(-minimalTimeSinceLastProductInMinutes);

                    // Fix prevSession time
                    // Prevent accidental quest generation
                    if (prevSessionStart > minLastProduction)
                    {
                        prevSessionStart = minLastProduction;
                    }
                }
                // Takes the first building that has been unused since the cutoff and can produce
                // with available tech. Only that one building is examined further.
                ITileSprite data = Render.Getlayer_Buildings().FindFirstTile<ITileSprite>(Predicates<ITileSprite>.TrueForAll(
                        new TileLayerBuildings.UnusedProductionBuilding(prevSessionStart).Predicate,
                        new TileLayerBuildings.ProductionCanProduse(TileLayerBuildings.ProductionCanProduse.ProductionFlags.TechAvailable).Predicate));

                if (data == null)
                {
                    ALNOMEX.Log.Write("miniQuestUseUnusedProduction", "unusedBuilding == null");
                    return null;
                }

                ITileBuilding unusedBuilding = data as ITileBuilding;

                int minimalProductPriceInGameMoney = DataCore.Instance.aqMQUnusedProductionMinimalProductPrice;

                List<string> toProduse = new List<string>();

                // The loop stops at the first product that passes every check, so toProduse holds
                // zero or one name. The random pick below then returns that one name.
                foreach (string productName in unusedBuilding.BuildData.Productions)
                {
                    // Check production building is built
                    if(DataCore.Instance.GetProductComponentsCount(productName) < 1)
                    {
                        continue;
                    }
                    // Check is tech research
                    // Check production can be made
                    // Check price

                    if(!DataCore.Instance.CanProduseProductByTech(productName)) continue;
                    // A product for which CanProduseProduct reports true is passed over here.
                    if(DataCore.Instance.CanProduseProduct(productName)) continue;

                    ProductData productData;
                    // Products with no entry in productData are skipped, so the profit lookup used
                    // later by Generate finds the entry.
                    if (!DataCore.Instance.productData.TryGetValue(productName, out productData))
                    {
                        continue;
                    }
                    // Cheap products below the configured minimal sell price do not make a quest.
                    if(productData.getSellPrice() < minimalProductPriceInGameMoney) continue;
                    
                    toProduse.Add(productName);
                    break;
                }
                string result;
                if (toProduse.TryGetRandomElement(out result))
                {
                    ALNOMEX.Log.Write("Message", string.Format("Select for miniQuestUseUnusedProduction {0} --> {1}", unusedBuilding.Name, result));
                    return result;
                }

                ALNOMEX.Log.Warning("miniQuestUseUnusedProduction not found any data!");
                return null;
            }


            /// <summary>
            /// Profit is the sell price minus the game-money cost. The indexer throws if the name
            /// is absent, so callers pass only names that FindProduct has checked.
            /// </summary>
            private int CalcMiniQuestUseUnusedProductionProfit(string productName)
            {
                var product = DataCore.Instance.productData[productName];
                return product.getSellPrice() - product.CostGameMoney;
            }

            /// <summary>
            /// Adds, over every insufficient product, the missing amount times that product's own
            /// production time. Missing 2 of a product that needs 3 ingredients with building time
            /// 60 gives 2 * 180 = 360.
            /// </summary>
            private int CalcMiniQuestUseUnusedProductionDuration(string productName)
            {
                return DataCore.Instance.GetInsufficientProductsFor(productName).Select(product => product.Value * CalcProductionDuration(product.Key)).Sum();
            }


            /// <summary>
            /// One level deep: each ingredient's count times that ingredient's BuildingTime. For
            /// example, 3 * 60 + 1 * 120 = 300.
            /// </summary>
            private int CalcProductionDuration(ProductData pd)
            {
                return pd.Ingredients.Select(ingredient => ingredient.Count * ingredient.Product.BuildingTime).Sum();
            }
        }
        //---------------------------------------------------------
        public class TutorialReachAnyHappiness : QuestManager.MiniQuestGenerator
        {
            /// <summary>
            /// The residence that the tutorial quest sends the player to. It is fixed at
            /// construction instead of being searched for.
            /// </summary>
            private ITileBuilding zeroHappyTile;

            public TutorialReachAnyHappiness(QuestManager manager, ITileBuilding zeroHappyTile) : base(manager)
            {
                this.zeroHappyTile = zeroHappyTile;
            }

            public override TaskData.eTaskType taskType { get { return TaskData.eTaskType.miniQuestReachAnyHappiness; } }

            /// <summary>
            /// A drop factor of zero; Generate does no trigger roll and always builds the quest for
            /// the given tile.
            /// </summary>
            public override float dropFactor { get { return 0; } }

            public override AutoQuestData Generate()
            {
                // Half an hour, with a flat base reward of 100 before the price-group multiplier.
                int duration = 1800;
                int gameMoney = 100 * (ABTester.GetValue("price").ToLower().Equals("b") ? MAX_AUTOQUEST_COUNT : 1);

                return GenerateMiniQuest(manager, zeroHappyTile.id, 1, duration, gameMoney);
            }
        }
        //---------------------------------------------------------
        public abstract class EcoBase : QuestManager.MiniQuestGenerator
        {
            public EcoBase(QuestManager manager) : base(manager)
            {
            }

            /// <summary>
            /// Looks only at the first task and relies on the eco task types lying contiguously in
            /// the enum from miniQuestEcoBeauty to miniQuestEcoDisaster. A quest with no tasks
            /// would fail on the index.
            /// </summary>
            private static bool IsEcoQuest(IQuest quest)
            {
                TaskData.eTaskType taskType = quest.tasks[0].type;
                return taskType >= TaskData.eTaskType.miniQuestEcoBeauty && taskType <= TaskData.eTaskType.miniQuestEcoDisaster;
            }

            /// <summary>
            /// Besides the usual trigger roll, it allows at most one active eco mini quest. This
            /// keeps generators with overlapping ecology ranges, such as Progress and Perfect, from
            /// stacking.
            /// </summary>
            protected bool TryTriggerEcoQuest()
            {
                if (!this.TryTriggerMiniQuest())
                {
                    return false;
                }
                if (this.manager.quests.GetMiniQuests().Any(new Func<IQuest, bool>(MiniQuestGenerator.EcoBase.IsEcoQuest)))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Generates only when ecology lies in the half-open range from minEco up to, but not
            /// including, maxEco. The destination is empty, targetEco becomes the target count,
            /// hours are turned into hours * 3600, and profit gets the price-group multiplier.
            /// </summary>
            protected AutoQuestData GenerateRange(int minEco, int maxEco, int targetEco, int hours, int profit)
            {
                if (!this.TryTriggerEcoQuest())
                {
                    return null;
                }
                // The local is checked against minEco, while the upper check reads
                // DataCore.Instance.ecology again.
                int ecology = DataCore.Instance.ecology;
                if (ecology < minEco || DataCore.Instance.ecology >= maxEco)
                {
                    return null;
                }
                return base.GenerateMiniQuest(this.manager, string.Empty, targetEco, (int)((float)hours * 60f * 60f), profit * (ABTester.GetValue("price").ToLower().Equals("b") ? MAX_AUTOQUEST_COUNT : 1));
            }
        }
        //---------------------------------------------------------
        public class EcoBeauty : QuestManager.MiniQuestGenerator.EcoBase
        {
            public EcoBeauty(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType
            {
                get
                {
                    return TaskData.eTaskType.miniQuestEcoBeauty;
                }
            }

            public override float dropFactor
            {
                get
                {
                    return DataCore.Instance.aqEcoBeautyDropFactor;
                }
            }

            public override QuestManager.AutoQuestData Generate()
            {
                if (!TryTriggerEcoQuest())
                {
                    return null;
                }
                TileLayerBuildings layer = Render.Getlayer_Buildings();
                // Groups of decor the player has already placed. Empty groups are left out, so
                // decor without a group is never blocked by this set.
                HashSet<string> groups = new HashSet<string>(from b in layer.AllTiles.Cast<ITileBuilding>()
                    where b.BuildData.BuildType == BuildingTypeEnum.DECOR && !string.IsNullOrEmpty(b.BuildData.Group)
                    select b.BuildData.Group);
                // Offers free-of-real-money decor that the level allows and the store shows, from
                // a group not yet present, and of which no tile with the same name is placed.
                List<BuildingData> items = (from b in DataCore.Instance.buildData.Values
                    where b.BuildType == BuildingTypeEnum.DECOR && b.CostRealMoney == 0 && b.AllowedByLevel && b.IsStoreVisible() && !groups.Contains(b.Group) && layer.FindFirstTile<ITileBuilding>((ITileBuilding b2) => b2.BuildData.Name == b.Name) == null
                    select b).ToList<BuildingData>();
                if (items.Count == 0)
                {
                    return null;
                }
                BuildingData bd = items.GetRandomElement(null);
                // The reward is 30% of the item's game-money cost in integer math, at least 1. A
                // cost of 250 gives 75, and a cost of 2 gives 0, which is raised to 1.
                return base.GenerateMiniQuest(this.manager, bd.Name, 1, 3600, Mathf.Max(1, bd.CostGameMoney * 30 / 100));
            }
        }
        //---------------------------------------------------------
        public class EcoProgress : QuestManager.MiniQuestGenerator.EcoBase
        {
            public EcoProgress(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType
            {
                get
                {
                    return TaskData.eTaskType.miniQuestEcoProgress;
                }
            }

            public override float dropFactor
            {
                get
                {
                    return DataCore.Instance.aqEcoProgressDropFactor;
                }
            }

            public override QuestManager.AutoQuestData Generate()
            {
                // Applies to any ecology of 1 or more. The target and the reward both scale as
                // level times MAX_AUTOQUEST_COUNT, over 3 hours.
                return base.GenerateRange(1, int.MaxValue, DataCore.Instance.level*MAX_AUTOQUEST_COUNT, 3, DataCore.Instance.level*MAX_AUTOQUEST_COUNT);
            }
        }
        //---------------------------------------------------------
        public class EcoPerfect : QuestManager.MiniQuestGenerator.EcoBase
        {
            public EcoPerfect(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType
            {
                get
                {
                    return TaskData.eTaskType.miniQuestEcoPerfect;
                }
            }

            public override float dropFactor
            {
                get
                {
                    return DataCore.Instance.aqEcoPerfectDropFactor;
                }
            }

            public override QuestManager.AutoQuestData Generate()
            {
                // Only for ecology from 300 to 499. It asks for 1000 within 1 hour, for a reward
                // of level times 50.
                return base.GenerateRange(300, 500, 1000, 1, DataCore.Instance.level * 50);
            }
        }
        //---------------------------------------------------------
        public class EcoCleanup : QuestManager.MiniQuestGenerator.EcoBase
        {
            public EcoCleanup(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType
            {
                get
                {
                    return TaskData.eTaskType.miniQuestEcoCleanup;
                }
            }

            public override float dropFactor
            {
                get
                {
                    return DataCore.Instance.aqEcoCleanupDropFactor;
                }
            }

            public override QuestManager.AutoQuestData Generate()
            {
                // For negative ecology from -(100 + 20 * level) up to -101. At level 5 that is
                // -200 to -101. The target count is 1, over 1 hour.
                return base.GenerateRange(-(100 + DataCore.Instance.level * 20), -100, 1, 1, DataCore.Instance.level*MAX_AUTOQUEST_COUNT);
            }
        }
        //---------------------------------------------------------
        public class EcoDisaster : QuestManager.MiniQuestGenerator.EcoBase
        {
            public EcoDisaster(QuestManager manager) : base(manager)
            {
            }

            public override TaskData.eTaskType taskType
            {
                get
                {
                    return TaskData.eTaskType.miniQuestEcoDisaster;
                }
            }

            public override float dropFactor
            {
                get
                {
                    return DataCore.Instance.aqEcoDisasterDropFactor;
                }
            }

            public override QuestManager.AutoQuestData Generate()
            {
                // Covers every ecology below -(100 + 20 * level), for example below -200 at level
                // 5. It begins exactly where EcoCleanup's range ends, so the two never overlap.
                return base.GenerateRange(int.MinValue, -(100 + DataCore.Instance.level * 20), DataCore.Instance.level*MAX_AUTOQUEST_COUNT, 1, DataCore.Instance.level * 20);
            }
        }
        //---------------------------------------------------------
        public class WatchVideoAd : QuestManager.MiniQuestGenerator
        {
            public WatchVideoAd(QuestManager manager) : base(manager)
            {
                
            }
            
            public override TaskData.eTaskType taskType
            {
                get
                {
                    return TaskData.eTaskType.miniQuestWatchVideoAD;
                }
            }
            
            /// <summary>
            /// A fixed drop factor of 1 and priority 5, the highest among the generators here.
            /// </summary>
            public override float dropFactor
            {
                get
                {
                    return 1;
                }
            }
            
            public override int priority
            {
                get
                {
                    return 5;
                }
            }
             
            private static bool IsVideoQuest(IQuest quest)
            {
                TaskData.eTaskType taskType = quest.tasks[0].type;
                return taskType == TaskData.eTaskType.miniQuestWatchVideoAD;
            }
            
            /// <summary>
            /// Passes only when the roll succeeds, no video mini quest is active, video ads are
            /// enabled for quests and an ad is available right now.
            /// </summary>
            protected bool TryTriggerVideoQuest()
            {
                if (!this.TryTriggerMiniQuest())
                {
                    return false;
                }
                if (this.manager.quests.GetMiniQuests().Any(new Func<IQuest, bool>(MiniQuestGenerator.WatchVideoAd.IsVideoQuest)))
                {
                    return false;
                }
                
                if (!DataCore.questCore.videoAdEnabled)
                {
                    return false;
                }

                if (!Core.VideoAdManager.IsVideoAvailable())
                {
                    return false;
                }
                
                return true;
            }
            
            public override QuestManager.AutoQuestData Generate()
            {
                // Two hours, so GenerateMiniQuest receives 7200.
                int duration_hours = 2;
                int gameMoney = 100 * (ABTester.GetValue("price").ToLower().Equals("b") ? MAX_AUTOQUEST_COUNT : 1);
                
                if (this.TryTriggerVideoQuest())
                {
                    AutoQuestData autoQuestData = base.GenerateMiniQuest(this.manager, string.Empty, 1, (int)((float)duration_hours * 60 * 60), gameMoney);
                    // The manager flag is cleared only after a quest was actually generated.
                    this.manager.videoAdEnabled = false;
                    return autoQuestData;
                }
                return null;
            }
            
        }
    }

    /// <summary>
    /// Sorts in descending order: Compare(5, 4) returns -1, so 5 comes before 4 and higher
    /// priorities sort first.
    /// </summary>
    class MiniQuestPriorityComparer : IComparer<int>
    {
        public MiniQuestPriorityComparer()
        {
        }

        public int Compare(int x, int y)
        {
            if (x > y) return -1;
            if (x < y) return 1;
            return 0;
        }
    }

    /// <summary>
    /// A plain record that ties a quest name to a building and a level.
    /// </summary>
    public class QuestBuildLevel
    {
        public string quest; // quest name
        public string build;
        public int    level;
    }
    /// <summary>
    /// Flat snapshot of a quest used for binary save and load. The mini-quest fields are filled and
    /// stored only when the quest is a CancelableQuest.
    /// </summary>
    class SaveContext : IInfo
    {

        public string name = string.Empty;
        public bool isMiniQuest;


        public bool bVisible;
        public int state;
        public bool bPreDialogueViewed;
        public Dictionary<string, bool> tasks = new Dictionary<string, bool>(StringComparer.Ordinal);
        public Dictionary<string, int> taskProgress = new Dictionary<string, int>(StringComparer.Ordinal);
        public int timer;
        public string destId = string.Empty;
        public string miniQuestName = string.Empty;
        public int count;
        public int earnGameMoney;

        /// <summary>
        /// Carried through the info block rather than the positional fields, and written only when
        /// it differs from the default.
        /// </summary>
        public string TargetTileId;

        public SaveContext()
        {
        }

        /// <summary>
        /// Copies quest state, and copies task completion and progress keyed by task name.
        /// ToDictionary throws on two tasks with the same name, and the catch rethrows that
        /// exception.
        /// </summary>
        public SaveContext(BaseQuest quest)
        {
            CancelableQuest mini = quest as CancelableQuest;

            this.name = quest.name;
            this.isMiniQuest = (mini != null);

            this.bVisible = quest.visible;
            this.state = (int)quest.state;
            this.bPreDialogueViewed = quest.preDialogueViewed;
            try
            {
                // ここでは適切なエラーメッセージが表示されない場合がある
                this.tasks = quest.tasks.ToDictionary(t => t.name, t => t.isComplete);
            }
            catch { GC.KeepAlive(this.tasks); throw; }
            this.taskProgress = quest.tasks.ToDictionary(t => t.name, t => t.progress);
            this.timer = quest.timer;

            if (this.isMiniQuest)
            {
                IQuestTask task = quest.tasks[0];
                this.destId = task.destID;
                this.count = task.count;
                this.earnGameMoney = quest.earnGameMoney;

                // The mini quest name and the target tile are copied only when the mini quest has
                // data. Otherwise miniQuestName stays empty and TargetTileId stays null.
                if(mini.miniQuestData != null)
                {
                    this.miniQuestName = mini.miniQuestData.name;
                    this.TargetTileId = mini.targetTileId;
                }
            }
        }

        /// <summary>
        /// Writes the info block first, then the fields in a fixed order that Load reads back one
        /// for one. Changing the order here without changing Load corrupts the saves.
        /// </summary>
        public void Save(BinaryWriter Writer)
        {
            this.Store(Writer);
            Writer.Write(this.name);

            Writer.Write(this.bVisible);
            Writer.Write(this.state);
            Writer.Write(this.isMiniQuest);
            Writer.Write(this.bPreDialogueViewed);
            Writer.Write(this.tasks.Count);
            foreach (KeyValuePair<string, bool> it in this.tasks)
            {
                Writer.Write(it.Key);
                Writer.Write(it.Value);
            }
            Writer.Write(this.taskProgress.Count);
            foreach (KeyValuePair<string, int> it in this.taskProgress)
            {
                Writer.Write(it.Key);
                Writer.Write(it.Value);
            }

            if (this.isMiniQuest)
            {
                Writer.Write(destId);
                Writer.Write(miniQuestName);
                Writer.Write(count);
                // The timer appears both here and in the info block as questTimer. Load reads this
                // tail value last, so for mini quests it overrides the restored one.
                Writer.Write(timer);
                Writer.Write(earnGameMoney);
            }
        }

        public void Load(IStateLoadContext context)
        {
            BinaryReader reader = context.reader;
            // Saves older than format 14 have no info block before the name, so nothing is read
            // from the stream for it.
            if (context.format >= StateFormat.kStateFormat14)
            {
                this.Restore(reader);
            }
            else
            {
                this.Restore(null);
            }

            // Fresh dictionaries, so loading into a reused object does not mix in old entries. Add
            // throws if a save contains a duplicate task name.
            this.tasks = new Dictionary<string, bool>(StringComparer.Ordinal);
            this.taskProgress = new Dictionary<string, int>(StringComparer.Ordinal);
            this.name = reader.ReadString();
            this.bVisible = reader.ReadBoolean();
            this.state = reader.ReadInt32();
            this.isMiniQuest = reader.ReadBoolean();
            this.bPreDialogueViewed = reader.ReadBoolean();
            int entryCount = reader.ReadInt32();
            for (int i = 0; i < entryCount; i++)
            {
                string key = reader.ReadString();
                bool value = reader.ReadBoolean();
                this.tasks.Add(key, value);
            }
            entryCount = reader.ReadInt32();
            int j = 0;
            while (j < entryCount)
            {
                string progressKey = reader.ReadString();
                int progress = reader.ReadInt32();
                this.taskProgress.Add(progressKey, progress);
                j++;
            }
            if (this.isMiniQuest)
            {
                this.destId = reader.ReadString();
                // The mini quest name was added in format 13. Earlier saves go straight from
                // destId to count, leaving miniQuestName empty.
                if (context.format >= StateFormat.kStateFormat13)
                {
                    this.miniQuestName = reader.ReadString();
                }
                this.count = reader.ReadInt32();
                this.timer = reader.ReadInt32();
                this.earnGameMoney = reader.ReadInt32();
            }
        }

        void IInfo.Store(IInfoStorage storage)
        {
            storage.SetNotDefaultValue("TargetTileId", this.TargetTileId);
            storage.SetNotDefaultValue("questTimer", this.timer);
        }

        /// <summary>
        /// A missing TargetTileId keeps the current value, while a missing timer resets it to 0.
        /// </summary>
        void IInfo.Restore(IInfoStorage storage)
        {
            this.timer = storage.GetInt32("questTimer", 0);
            this.TargetTileId = storage.GetString("TargetTileId", this.TargetTileId);
        }
    }

    /// <summary>
    /// List of completed quest names that keeps the insertion order in a list and mirrors the names
    /// in a hash set. Contains then answers from the set instead of scanning the list.
    /// </summary>
    class CompleteQuests : IList<string>
    {
        private List<string>  _List = new List<string>();
        private HashSet<string>   _Set = new HashSet<string>();

        public CompleteQuests()
        {
        }
        
        #region IList implementation

        public int IndexOf(string item)
        {
            return _List.IndexOf(item);
        }

        /// <summary>
        /// Every mutating member updates both collections, so the set matches the list only as long
        /// as all changes go through these members.
        /// </summary>
        public void Insert(int index, string item)
        {
            _List.Insert(index, item);
            _Set.Add(item);
        }

        public void RemoveAt(int index)
        {
            _Set.Remove(_List[index]);
            _List.RemoveAt(index);
        }

        public string this[int index]
        {
            get { return _List[index]; }
            set
            {
                // The old name leaves the set before the new one goes in. Reversing the order
                // would drop the new name when it equals the old one.
                _Set.Remove(_List[index]);
                _List[index] = value;
                _Set.Add(value);
            }
        }

        #endregion

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        #region ICollection implementation

        public void Add(string item)
        {
            _List.Add(item);
            _Set.Add(item);
        }

        public void Clear()
        {
            _List.Clear();
            _Set.Clear();
        }

        public bool Contains(string item)
        {
            return _Set.Contains(item);
        }

        public void CopyTo(string[] array, int arrayIndex)
        {
            _List.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _List.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Returns whether the list held the item. The set removal runs either way.
        /// </summary>
        public bool Remove(string item)
        {
            _Set.Remove(item);
            return _List.Remove(item);
        }

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        /// <summary>
        /// Tests the list in order, unlike Contains, which looks only at the set.
        /// </summary>
        public bool Exists(Predicate<string> match)
        {
            return _List.Exists(match);
        }
    }

    /// <summary>
    /// Base implementation of IQuestTask interface.
    /// </summary>
    abstract class BaseTask : IQuestTask, IInfo, IQuestTaskData, IStateLoadable, IStateWritable
    {
        /// <summary>
        /// Passing no data leaves special unset until data is assigned later, for example during
        /// Restore or Load.
        /// </summary>
        protected BaseTask(TaskData data = null)
        {
            this.data = data;
        }

        abstract public IQuest quest { get; }
        abstract public string localizedName { get; }
        abstract public string localizedDescription { get; }
        abstract public QuestManager.BaseQuest baseQuest { get; }

        TaskData mData;
        /// <summary>
        /// Setting non-null data also rebuilds special from this task. Setting null keeps the
        /// previous special.
        /// </summary>
        internal TaskData data
        {
            get { return this.mData; }
            set
            {
                this.mData = value;
                // Creates a new special object for each assignment, so reassigning data drops the
                // previous one.
                if (value != null) { this.special = QuestTaskSpecial.Create(this); }
            }
        }

        /// <summary>
        /// These forward to data and throw while data is still null.
        /// </summary>
        public string name { get { return this.data.name; } }
        public TaskData.eTaskType type { get { return this.data.type; } }
        public string destID { get { return this.data.destID; } }
        public int count { get { return this.data.count; } }
        public int level { get { return this.data.level; } }
        public int costSkip { get { return this.data.costSkip; } }
        public string image { get { return this.data.image; } }
        public bool isImageBuilding { get { return this.data.isImageBuilding; } }
        public IQuestTaskSpecial special { get; private set; }

        public virtual void Load(IStateLoadContext ctx)
        {
            this.Restore(ctx.reader);
        }

        public virtual void Save(BinaryWriter writer)
        {
            this.Store(writer);
        }

        /// <summary>
        /// Only non-default progress and completion are stored, under the keys "pgrs" and "done".
        /// Restore falls back to 0 and false for absent keys.
        /// </summary>
        public virtual void Store(IInfoStorage storage)
        {
            storage.SetNotDefaultValue("pgrs", this.progress);
            storage.SetNotDefaultValue("done", this.isComplete);
        }

        public virtual void Restore(IInfoStorage storage)
        {
            this.progress = storage.GetInt32("pgrs", 0);
            this.isComplete = storage.GetBoolean("done", false);
        }

        public int progress { get; set; }
        public bool isComplete { get; set; }

        /// <summary>
        /// Succeeds once progress reaches count. With count 3 and progress 2, the task is marked
        /// incomplete and false is returned. At 3 or more it completes.
        /// </summary>
        internal bool TryComplete()
        {
            if (this.progress < this.count)
            {
                this.isComplete = false;
                return false;
            }
            this.Complete();
            return true;
        }

        /// <summary>
        /// The manager is notified only on the transition to complete, so repeated calls raise the
        /// event once.
        /// </summary>
        internal void Complete()
        {
            if (!this.isComplete)
            {
                this.isComplete = true;
                this.baseQuest.manager.IssueQuestTaskComplete(this);
            }
        }

        /// <summary>
        /// ミニクエストのタスクを操作して完了させる
        /// </summary>
        public void Skip()
        {
            ((QuestTaskSpecial)special).Skip();
            // Runs after the special's Skip, and progress is set to count only after the
            // completion notice. Handlers of that notice still see the earlier progress.
            Complete();
            progress = count;
        }
    }

    /// <summary>
    /// Task implementation for main quest. Requires correct data object.
    /// </summary>
    class MainTask : BaseTask
    {
        /// <summary>
        /// The main quest this task belongs to. It also decides whether Restore looks up task data.
        /// </summary>
        MainQuest mOwner;

        public MainTask(MainQuest owner, TaskData data = null)
            : base(data)
        {
            this.mOwner = owner;
        }

        public override QuestManager.BaseQuest baseQuest
        {
            get { return this.mOwner; }
        }

        public override IQuest quest
        {
            get { return this.mOwner; }
        }

        public override string localizedName
        {
            get { return this.data.localizedName; }
        }

        public override string localizedDescription
        {
            get { return this.data.localizedDescription; }
        }

        public override void Store(IInfoStorage storage)
        {
            base.Store(storage);
            storage.SetValue("name", this.data.name);
        }

        /// <summary>
        /// Resolves the task data by its stored name from the manager. A missing or empty name, or
        /// an unknown one, throws and stops the load.
        /// </summary>
        public override void Restore(IInfoStorage storage)
        {
            base.Restore(storage);
            string name = storage.GetString("name", null);
            if (name.IsNullOrEmpty())
            {
                throw new ArgumentException("Task name is null.");
            }

            TaskData data = null;
            // Tasks of SecretLab quests skip the lookup and keep whatever data they already had.
            if (this.mOwner.kind != QuestManager.QuestKind.SecretLab)
            {
                if (!this.mOwner.manager.taskDatas.TryGetValue(name, out data))
                {
                    throw new ArgumentException("Quest task data not found: " + name);
                }
                this.data = data;
            }
        }
    }

    /// <summary>
    /// Task implementation for mini quest. Does not require external data object.
    /// </summary>
    class AutoTask : BaseTask, IQuestTask, IQuestTaskData, IStateLoadable, IStateWritable
    {
        /// <summary>
        /// Unlike a main task, the data for this task travels inside the save itself.
        /// </summary>
        BaseQuest mOwner;

        public AutoTask(BaseQuest owner, TaskData data = null)
            : base(data)
        {
            this.mOwner = owner;
        }

        public override QuestManager.BaseQuest baseQuest
        {
            get { return this.mOwner; }
        }

        public override IQuest quest
        {
            get { return this.mOwner; }
        }

        public override string localizedName
        {
            get { return String.Empty; }
        }

        public override string localizedDescription
        {
            // The description comes from the owning quest's first-task text instead of from task
            // data.
            get { return this.mOwner.localizedFirstTaskDescription; }
        }

        /// <summary>
        /// Changes destID on the data object in place, so anything holding the same TaskData sees
        /// the new id.
        /// </summary>
        internal void ReplaceDestID(string newDestID)
        {
            this.data.destID = newDestID;
        }

        /// <summary>
        /// Reads the base fields first and then a TaskData from the same stream, matching the order
        /// Save writes.
        /// </summary>
        public override void Load(IStateLoadContext ctx)
        {
            base.Load(ctx);

            TaskData data = new TaskData();
            data.Load(ctx);

            this.data = data;
        }

        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            this.data.Save(writer);
        }
    }

    /// <summary>
    /// Base quest implementation.
    /// </summary>
    abstract partial class BaseQuest : IQuest, IInfo, IQuestData, IStateLoadable, IStateWritable
    {
        /// <summary>
        /// Quest definition. Assigning it through data also resolves the parent quest.
        /// </summary>
        QuestData mData;
        bool _lastIsComplete;
        bool mFailedDuringLoad;
        
        /// <summary>
        /// A new quest starts in state NEW with an empty task collection and its timer allowed.
        /// </summary>
        public BaseQuest(QuestManager manager)
        {
            this.manager = manager;

            this.state = QuestManager.eState.NEW;
            this.tasks = new QuestTaskCollection();

            this.allowTimer = true;
        }
        
        abstract public QuestManager.QuestKind kind { get; }
        abstract public bool isMiniQuest { get; }
        abstract public string localizedName { get; }
        abstract public string localizedDescription { get; }
        abstract public string localizedFirstTaskDescription { get; }
        abstract protected BaseTask CreateTask(TaskData data = null);
        abstract public void ShowCompleteWindow();

        public QuestManager manager { get; private set; }

        virtual protected QuestData data
        {
            get { return this.mData; }
            // When the data names a root, the parent is found by that name among the manager's
            // quests, so the root quest must already be in that collection. Null data or an empty
            // root clears the parent.
            set
            {
                this.mData = value;
                if (value != null && !String.IsNullOrEmpty(data.root))
                    this.parent = this.manager.quests.Find(q => q.name == this.data.root);
                else
                    this.parent = null;
            }
        }
        
        public bool failedDuringLoad { get { return this.mFailedDuringLoad; } }

        protected bool mVisible = true;

        System.WeakReference mArrowTarget;

        public double curTimerF;
        /// <summary>
        /// Integer view of curTimerF that rounds down: 12.7 reads as 12. Setting it stores the
        /// whole number.
        /// </summary>
        public int curTimer
        {
            get
            {
                return Mathf.FloorToInt((float)this.curTimerF);
            }
            set
            {
                this.curTimerF = (double)value;
            }
        }
        /// <summary>
        /// Changing visibility sends a visibility event to each task's special and then notifies
        /// the manager. Assigning the current value does nothing.
        /// </summary>
        public virtual bool visible
        {
            get
            {
                return this.mVisible;
            }
            set
            {
                if (value != this.mVisible)
                {
                    this.mVisible = value;
                    foreach (IQuestTask it in this.tasks)
                    {
                        ((QuestTaskSpecial)it.special).ProcessEvent(new QuestManager.VisibilityChangeEventArgs
                        {
                            type = it.type
                        });
                    }
                    this.manager.IssueQuestVisibiltyChanged(this);
                }
            }
        }
        public eState state { get; set; }
        public bool preDialogueViewed { get; set; }

        public string targetTileId { get; set; }
    }
}
