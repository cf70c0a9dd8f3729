/*
 * Runs the mini-quest side of the quest manager and routes gameplay events to quest tasks. At
 * construction, the manager groups mini-quest generators by priority and asks the backend for
 * video-ad settings. Each generation pass feeds ticks to every generator and then starts new mini
 * quests in priority order. Once ten mini quests exist, a new one gets in only by evicting hidden
 * quests of lower priority. The many event methods wrap a game action in a TaskProgressEventArgs
 * and pass it to ProcessEvent, which finds the matching tasks. LoadData fills the task, quest and
 * mini-quest tables that the lookup helpers read.
 */
#define AQUALOG

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

public partial class QuestManager
{
    /// <summary>
    /// Cap on concurrent mini quests; TryPreparePlaceForMiniquest compares the live count against
    /// it before each new mini quest is started.
    /// </summary>
    public const int MAX_AUTOQUEST_COUNT = 10;

    #region PublicFields

    private const float TimeMultiplier = 1f;

    public ALNOMEX.JsonObject videoAdPrizeJson;

    public bool videoAdEnabled { get; set; }

    /// <summary>
    /// Generators grouped by their priority value; the sorted dictionary's comparer decides the
    /// order in which GenerateMiniQuests visits the groups.
    /// </summary>
    private SortedDictionary<int, List<MiniQuestGenerator>> mMiniQuestGenerators;
    /// <summary>
    /// Reverse lookup from task type to generator priority, used to rank existing mini quests
    /// during eviction; types without a generator have no entry.
    /// </summary>
    private Dictionary<TaskData.eTaskType, int> mMiniQuestTaskTypePriorities;

    private void PrepareMiniQuestGenerators()
    {
        // MiniQuestPriorityComparer fixes the key order, so it also fixes which priority group
        // gets first claim on free mini-quest slots.
        this.mMiniQuestGenerators = new SortedDictionary<int, List<MiniQuestGenerator>>(new MiniQuestPriorityComparer()); 
        this.mMiniQuestTaskTypePriorities = new Dictionary<TaskData.eTaskType, int>();

        foreach (var type in TaskData.miniQuestTaskTypes)
        {
            // This type gets no generator and no priority entry, so looking up its priority
            // through GetTaskPriority throws.
            if (type == TaskData.eTaskType.miniQuestUseUnusedProduction)
                continue;

            var generator = MiniQuestGenerator.Create(this, type);
            List<MiniQuestGenerator> list;
            // Generators that share a priority go into one list, created the first time that
            // priority appears.
            if (!this.mMiniQuestGenerators.TryGetValue(generator.priority, out list))
                this.mMiniQuestGenerators[generator.priority] = list = new List<MiniQuestGenerator>();
            this.mMiniQuestTaskTypePriorities[type] = generator.priority;
            list.Add(generator);
        }

        // Starts the video-ad request from the constructor, so the ad state is fetched as soon as
        // the manager exists.
        RequestAndFetchVideoQuestData();
    }

    private void InitVideoAds(ALNOMEX.JsonArray provs)
    {
        ALNOMEX.Log.Trace("InitVideoAds+");
        
        Vungle.init("VUNGLE_ANDROID_APP_ID", "VUNGLE_IOS_APP_ID", "");
        
        Core.VideoAdManager.Init();
        Core.VideoAdManager.AdProvidersFromJson(provs);
        Core.VideoAdManager.FetchAd();
    }

    public void RequestAndFetchVideoQuestData()
    {
        // Only local-area-network reachability lets the request go ahead; carrier data or no
        // connection reschedules this method through Timer.Delay(60) and sends nothing.
        if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            Timer.Delay(60, RequestAndFetchVideoQuestData);
            return;
        }

        // Cleared before the call so the flag stays false unless this response reports status
        // "ok".
        videoAdEnabled = false;
        BackEndRequest.CallWithSession("ads.video.show", null, json => 
        {
            ALNOMEX.Log.Trace("ads.video.show = " + json);    
            // The "ok" branch stores the whole response as the prize JSON and starts the ad
            // providers it lists.
            if (json.Contains("status") && json["status"].Equals("ok"))
            {
                videoAdEnabled = true;
                videoAdPrizeJson = json;

                InitVideoAds(json.GetArray("providers"));

                if (json.Contains("videos"))
                {
                    // The "videos" object is dereferenced straight away; only the nested lookup is
                    // checked for null.
                    var o = json.GetObject("videos").GetObject("ixvevik");
                    if (o != null)
                    {
                        var provider = Core.VideoAdManager.GetProvider<CGAdProvider>();
                        ALNOMEX.Log.Trace("CGAdProvider != null : " + (provider != null));
                        if (provider != null)
                        {
                            provider.GetVideos(o);
                        }
                    }
                }
            }
            else if (json.Contains("try_after"))
            {
                // The server delay plus five is the retry delay: try_after "100" gives 105.
                // float.Parse throws if the value is not numeric.
                float tryAfter = float.Parse(json["try_after"].ToString()) + 5;
                Timer.Delay(tryAfter, RequestAndFetchVideoQuestData);
                
                // The retry is already scheduled at this point; a very long delay is reported as a
                // problem but not shortened.
                if (tryAfter > 172800) // 2суток
                {
                    VideoAdManager.ReportProblem(VideoAdManager.VideoAdProblemType.TwoLongTryAfter, 
                        json.ToString());
                }
            }
            else
            {
                // A response with neither an "ok" status nor try_after schedules no retry, so
                // requests stop until something calls this method again.
                VideoAdManager.ReportProblem(VideoAdManager.VideoAdProblemType.IncorrectServerAnswer, 
                    json.ToString());
            }
        }, 
        x => 
        {
            // A failed call is logged and reported; this callback does not schedule a retry
            // either.
            ALNOMEX.Log.Error("ads.video.show error:" + x);
            VideoAdManager.ReportProblem(VideoAdManager.VideoAdProblemType.ServerCallbackError, 
                x.ToString());
        });
    }

    /// <summary>
    /// Null data, which generators may return, is skipped silently; otherwise the data is wrapped
    /// as a cancelable quest, started, announced with a sound and shown on the humans layer.
    /// </summary>
    private void StartMiniQuest(AutoQuestData data)
    {
        if (data == null)
            return;

        var quest = new CancelableQuest(this, data);
        StartQuest(quest, true);
        AudioManager.PlaySound(AudioManager.SoundID.HABITANT_ATTENTION, 1f);
        Render.Getlayer_Humans().RefreshMiniQuests();
    }

    /// <summary>
    /// Set only for the length of one GenerateMiniQuests pass, so generators running inside that
    /// pass can read it; the finally block clears it again.
    /// </summary>
    private bool initialTick;
    public void GenerateMiniQuests(bool initialTick, int ticks)
    {
        try
        {
            this.initialTick = initialTick;
            
            // Existing mini quests get their regeneration ticks even when no new quests will be
            // generated.
            foreach (var miniQuest in this.quests.GetMiniQuests().Cast<CancelableQuest>())
            {
                miniQuest.TryRegen(ticks);
            }

            // Zero or negative ticks end the pass after regeneration.
            if (ticks < 1)
                return;

            // New mini quests are generated only when the humans layer has at least one tile.
            if (Render.Getlayer_Humans().TilesCount > 0)
            {
                foreach (var kv in this.mMiniQuestGenerators)
                {
                    // Shuffling inside each priority group varies which of the equally ranked
                    // generators gets a slot first.
                    kv.Value.SwapShuffle();
                }

                // Every generator receives its ticks before any generation begins, so an early
                // stop in the next loop does not cost later generators their accumulated ticks.
                foreach (var kv in this.mMiniQuestGenerators)
                {
                    for (int i = 0; i < kv.Value.Count; i++)
                    {
                        kv.Value[i].AddTicks(ticks);
                    }
                }

                // Groups are visited in comparer order; the first time room cannot be made, the
                // whole pass stops, which leaves all remaining generators waiting for the next
                // pass.
                foreach (var kv in this.mMiniQuestGenerators)
                {
                    for (int i = 0; i < kv.Value.Count; i++)
                    {
                        var generator = kv.Value[i];

                        if (!TryGenerateAndStartMiniQuest(generator))
                            return;

                        // A drop factor of 1 or more tries for maxCount quests in total: with
                        // maxCount 3 it makes the first attempt above plus iterations 1 and 2.
                        if (generator.dropFactor >= 1f)
                        {
                            for (int iter = 1; iter < generator.maxCount; iter++)
                            {
                                if (!TryGenerateAndStartMiniQuest(generator))
                                    return;
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            // Reset in finally so an exception thrown by a generator cannot leave the flag set for
            // later calls.
            this.initialTick = false;
        }
    }

    /// <summary>
    /// Returns true once room was made, even if Generate returned null and StartMiniQuest therefore
    /// started nothing.
    /// </summary>
    private bool TryGenerateAndStartMiniQuest(MiniQuestGenerator generator)
    {
        if (!TryPreparePlaceForMiniquest(generator))
            return false;

        StartMiniQuest(generator.Generate());
        return true;
    }

    /// <summary>
    /// Priority of a task is the priority of the generator registered for its type; a null task or
    /// a type with no generator throws instead of returning a default.
    /// </summary>
    private int GetTaskPriority(IQuestTask task)
    {
        if (task == null) throw new ArgumentNullException("task");
        var type = task.type;
        int fromDictionary;
        if (this.mMiniQuestTaskTypePriorities.TryGetValue(type, out fromDictionary))
            return fromDictionary;

        throw new ArgumentException(String.Format("Task type not found: {0}, for task {1}", type, task.name));
    }

    /// <summary>
    /// Returns true at once while fewer than ten mini quests exist. At the cap, only hidden quests
    /// may be evicted, lowest priority value first, and only those whose priority is below the
    /// generator's. The method returns true as soon as the count drops below the cap.
    /// </summary>
    private bool TryPreparePlaceForMiniquest(MiniQuestGenerator gen)
    {
        var currentMiniQuestList = this.quests.GetMiniQuests().ToList();
        int currentMiniQuestCount = currentMiniQuestList.Count;
        if (currentMiniQuestCount >= MAX_AUTOQUEST_COUNT)
        {
            // Visible mini quests are never candidates for eviction.
            currentMiniQuestList = currentMiniQuestList.Where(q => !q.visible).ToList();
            // Eviction is tried only when hidden quests outnumber the overflow. With 11 quests, 3
            // of them hidden: 3 > 1, so eviction goes ahead and removes two quests (11 to 10 to 9)
            // before returning true.
            if (currentMiniQuestList.Count > currentMiniQuestCount - MAX_AUTOQUEST_COUNT)
            {
                // Shuffling before the sort orders quests of equal priority randomly.
                currentMiniQuestList.SwapShuffle();
                currentMiniQuestList.Sort((a, b) =>
                {
                    // Ranking by the first task assumes every mini quest has at least one task;
                    // GetTaskPriority throws for a type without a generator.
                    var pa = GetTaskPriority(a.tasks[0]);
                    var pb = GetTaskPriority(b.tasks[0]);
                    if (pa < pb) return -1;
                    if (pa > pb) return 1;
                    return 0;
                });

                for (int i = 0; i < currentMiniQuestList.Count; i++)
                {
                    var quest = currentMiniQuestList[i];
                    // Because the list is sorted ascending, the first quest whose priority is
                    // equal to or above the generator's means no cheaper quest remains, so the
                    // search stops.
                    if (mMiniQuestTaskTypePriorities[quest.tasks[0].type] >= gen.priority)
                        return false;

                    // Removals already made stay in effect even if a later quest in the loop stops
                    // the search with false.
                    RemoveQuest((BaseQuest)quest);
                    currentMiniQuestCount--;
                    if (currentMiniQuestCount < MAX_AUTOQUEST_COUNT)
                        return true;
                }
            }

            // Reached when too few hidden quests exist, or when the loop ran out before the count
            // fell below the cap.
            return false;
        }

        return true;
    }

    public void TutorialGenerateMiniQuest(ITileBuilding zeroHappyTile)
    {
        // The tutorial quest bypasses the cap check and the generator lists and is generated with
        // a single tick.
        StartMiniQuest(new MiniQuestGenerator.TutorialReachAnyHappiness(this, zeroHappyTile).Generate(1));
    }

    public AutoQuestData Debug_GenerateMiniQuest(string name, int ticks)
    {
        // Debug generation always runs as a non-initial tick, whatever pass was last in progress.
        this.initialTick = false;
        MiniQuestGenerator generator;
        switch (name)
        {
            // old
            case "click": 
                generator = new MiniQuestGenerator.ClickToComplete(this);
                break;
            case "collectflowers": 
                generator = new MiniQuestGenerator.CollectFlower(this);
                break;
            case "collectgarbage":
                generator = new MiniQuestGenerator.DestroyGarbage(this);
                break;
            case "business":
                generator = new MiniQuestGenerator.MakeProfitFromBusiness(this);
                break;
            case "makeproduct":
                generator = new MiniQuestGenerator.ReachAndSellProductObsolete(this);
                break;
            case "makeproducts":
                generator = new MiniQuestGenerator.ReachAndSellProductN(this);
                break;
            case "anyhappiness":
                generator = new MiniQuestGenerator.ReachAnyHappiness(this);
                break;
            case "maxhappiness":
                generator = new MiniQuestGenerator.ReachMaxHappiness(this);
                break;
            case "useproduct":
                generator = new MiniQuestGenerator.UseUnusedProductionObsolete(this);
                break;
            case "upgradehouse":
                generator = new MiniQuestGenerator.UpgradeHouse(this);
                break;
            // new 
            case "ecoBeauty":           
                generator = new MiniQuestGenerator.EcoBeauty(this);
                break;
            case "ecoProgress":           
                generator = new MiniQuestGenerator.EcoProgress(this);
                break;
            case "ecoPerfect":           
                generator = new MiniQuestGenerator.EcoPerfect(this);
                break;
            case "ecoCleanup":           
                generator = new MiniQuestGenerator.EcoCleanup(this);
                break;
            case "ecoDisaster":           
                generator = new MiniQuestGenerator.EcoDisaster(this);
                break;
            case "watchVideoAd":
                generator = new MiniQuestGenerator.WatchVideoAd(this);
                break;
            default:
                // Unknown names produce null, which Debug_StartMiniQuest turns into false.
                return null;
        }

        return generator.Generate(ticks);
    }

    public bool Debug_StartMiniQuest(string name, int ticks)
    {
        var autoQuestData = Debug_GenerateMiniQuest(name, ticks);
        if (autoQuestData != null)
        {
            // Goes through the same StartMiniQuest path as normal generation, but skips the cap
            // and eviction step.
            StartMiniQuest(autoQuestData);
            return true;
        }

        return false;
    }

    public TaskData.eTaskType Debug_GetMiniQuestType(string name)
    {
        switch (name)
        {
            // old
            case "click":
                return TaskData.eTaskType.miniQuestClickToComplete;
            case "collectflowers":
                return TaskData.eTaskType.miniQuestCollectFlower;
            case "collectgarbage":
                return TaskData.eTaskType.miniQuestDestroyGarbage;
            case "business":
                return TaskData.eTaskType.miniQuestMakeProfitFromBusiness;
            case "makeproduct":
                return TaskData.eTaskType.miniQuestReachAndSellProduct;
            case "anyhappiness":
                return TaskData.eTaskType.miniQuestReachAnyHappiness;
            case "maxhappiness":
                return TaskData.eTaskType.miniQuestReachMaxHappiness;
            case "useproduct":
                return TaskData.eTaskType.miniQuestUseUnusedProduction;
            case "upgradehouse":
                return TaskData.eTaskType.miniQuestUpgradeHouse;
            // new
            case "ecoBeauty":
                return TaskData.eTaskType.miniQuestEcoBeauty;
            case "ecoProgress":
                return TaskData.eTaskType.miniQuestEcoProgress;    
            case "ecoPerfect":
                return TaskData.eTaskType.miniQuestEcoPerfect;
            case "ecoCleanup":
                return TaskData.eTaskType.miniQuestEcoCleanup;    
            case "ecoDisaster":
                return TaskData.eTaskType.miniQuestEcoDisaster;
            case "watchVideoAd":
                return TaskData.eTaskType.miniQuestWatchVideoAD;
        }
        // Names not listed above fall back to the build task type.
        return TaskData.eTaskType.build;
    }

    public bool Debug_RemoveMiniQuest(TaskData.eTaskType type)
    {
        // Picks the first quest collection entry whose first task has the type; later matches are
        // left in place.
        var quest = quests.Find(q => q.isMiniQuest && q.tasks[0].type == type);
        if (quest != null)
        {
            quest.Destroy();
            return true;
        }

        return false;
    }

    #endregion

    #region PrivateMethods

    /// <summary>
    /// Collects mini-quest data of the given type that pass the checker. A non-empty additionalId
    /// keeps only entries listing that id and ignores namePart; otherwise a non-empty namePart
    /// keeps only entries whose name starts with it; with neither, every entry of the type
    /// qualifies. A random element is returned.
    /// </summary>
    private bool TryGetMiniQuestDataByType(TaskData.eTaskType type, out MiniQuestData result, string additionalId = null, string namePart = null, Predicate<MiniQuestData> checker = null)
    {
        var results = new List<MiniQuestData>();
        List<MiniQuestData> byNamePart = null;
        foreach (var v in miniQuestDatas.Values)
        {
            if (v.type != type)
                continue;
            
            if (checker != null && !checker(v))
            {
                ALNOMEX.Log.Write("MiniQuestData.TryGetMiniQuestDataByType", "Quest cant be started by restrictions: {0}", v);
                continue;
            }
            
            // The additionalId filter takes precedence, so entries matched here never reach the
            // namePart branch.
            if (!string.IsNullOrEmpty(additionalId))
            {
                if (v.additionalIds.Contains(additionalId))
                    results.Add(v);
                continue;
            }

            if (!string.IsNullOrEmpty(namePart))
            {
                if (v.name.StartsWith(namePart))
                {
                    if (byNamePart == null)
                        byNamePart = new List<MiniQuestData>();
                    byNamePart.Add(v);
                }
                // With a namePart given, entries that do not match are dropped rather than kept as
                // fallbacks, so results stays empty on this path.
                continue;
            }

            results.Add(v);
        }

        // Name-prefix matches are preferred over general results whenever at least one exists.
        if (byNamePart != null && byNamePart.TryGetRandomElement(out result))
            return true;

        if (results.TryGetRandomElement(out result))
            return true;

        ALNOMEX.Log.Write("MiniQuestData.TryGetMiniQuestDataByType", "Quest candidates not found for type: {0}", type);
        return false;
    }

    /// <summary>
    /// Lookup order: an exact mini-quest name, then a type-specific search, and last any entry of
    /// the type. Null comes back when nothing fits.
    /// </summary>
    private MiniQuestData ObjectByType(TaskData.eTaskType type, string additionalId = "",
        string miniQuestName = null, Predicate<MiniQuestData> checker = null)
    {
        MiniQuestData miniQuestData;
        if (!string.IsNullOrEmpty(miniQuestName) && miniQuestDatas.TryGetValue(miniQuestName, out miniQuestData))
            return miniQuestData;

        // For the business-profit type, the additionalId argument is passed as a name prefix
        // rather than an id, and there is no fallback to other entries of the type.
        if (type == TaskData.eTaskType.miniQuestMakeProfitFromBusiness)
        {
            if (TryGetMiniQuestDataByType(type, out miniQuestData, null, additionalId, checker))
                return miniQuestData;
            return null;
        }
        
        // First tries entries carrying the additionalId, then any entry of the type that passes
        // the checker.
        if (TryGetMiniQuestDataByType(type, out miniQuestData, additionalId, null, checker) ||
            TryGetMiniQuestDataByType(type, out miniQuestData, null, null, checker))
            return miniQuestData;
        
        ALNOMEX.Log.Write("MiniQuestData.ObjectByType", " : Quest not found type = {0}, additionalId = {1}, quest name = '{2}'",
            type, additionalId, miniQuestName);
        return null;
    }

    private static AutoQuestData GenerateMiniQuestData(QuestManager manager, MiniQuestData miniQuestData, string destId, int destCount, int timer, int profit)
    {
        if (miniQuestData == null)
            throw new ArgumentNullException("miniQuestData");

        // This type takes its task image from the target product's image, which overwrites the
        // field on the shared MiniQuestData object.
        if (miniQuestData.type == TaskData.eTaskType.miniQuestUseUnusedProduction)
        {
            miniQuestData.taskImage = ProductData.ObjectByName(destId).Image;
        }

        // Builds the single task from the data's type and image with the given target and count;
        // the quest then wraps that task with the data's images, profit and timer.
        var task = TaskData.GenerateMiniQuestTask(miniQuestData.type, destId, miniQuestData.taskImage, destCount, 0);
        return AutoQuestData.GenerateMiniQuest(manager, task, miniQuestData.image, miniQuestData.characterImage, profit, timer, miniQuestData);
    }

    private MiniQuestData GetRandomProductionMiniQuestData(IList<ProductData> products)
    {
        // An entry qualifies if it lists no additional ids, or if it lists every given product's
        // name. An empty product list makes All true, so every entry of the type qualifies.
        var data = new List<MiniQuestData>(miniQuestDatas.Values.Where(mqd => mqd.type == TaskData.eTaskType.miniQuestReachAndSellProduct &&
                (mqd.additionalIds.Count == 0 || products.All(p => mqd.additionalIds.Contains(p.Name)))));
        // Returns null when no entry qualifies.
        return data.GetRandomElement((MiniQuestData)null);
    }

    #endregion

    public void JoinToSocialGroup()
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.joinToGroup,
            destID = "NULL",
        });
    }
    
    public void JointToVKGroup(string groupLink)
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.joinToSocialGroup,
            destID = groupLink,
        });
    }

    public void PlacedNewBuild(string buildName)
    {
        var e = new TaskProgressEventArgs();
        e.type = TaskData.eTaskType.build;
        e.destID = buildName;
        ProcessEvent(e);

        {
            BuildingData data;
            // Besides the build event, placing a building of the DECOR type sends one unit of
            // progress to eco-beauty tasks, keyed by the building's data name.
            if (DataCore.Instance.buildData.TryGetValue(buildName, out data) && data.BuildType == BuildingTypeEnum.DECOR)
            {
                e = new TaskProgressEventArgs();
                e.type = TaskData.eTaskType.miniQuestEcoBeauty;
                e.destID = data.Name;
                e.progress = 1;
                ProcessEvent(e);
            }
        }
    }

    public void UpgradedBuild(string buildId)
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestUpgradeHouse,
            destID = buildId,
        });
    }

    public void UpgradedBuildForLevel(string buildName, int level)
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.upgradeBuild,
            destID = buildName,
            progress = level
        });
    }
    
    public void ProductStart(string productName)
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestUseUnusedProduction,
            destID = productName,
        });
    }

    public void ProductComplete(string productName, TileBuilding tile)
    {
        // The current stored amount of the product is reported as a reach event before the
        // completed-product event, which carries the producing tile.
        Reach(productName, DataCore.Instance.productStorage[productName]);
        ProcessEvent(new TileProgressEventArgs { type = TaskData.eTaskType.product, destID = productName, tile = tile });
    }

    public void UFOProductAddedToStorage(string productName, int count = 1)
    {
        ProcessEvent(new TaskProgressEventArgs( ) { type = TaskData.eTaskType.UFOProduct, destID = productName, progress = count });
    }
    public void SecretLabProductAddedToStorage(string productName, int count = 1)
    {
        ProcessEvent(new TaskProgressEventArgs() { type = TaskData.eTaskType.SecretLabProduct, destID = productName, progress = count });
    }
    public void ProductStorageUpdated(string productName)
    {
        // Carries zero progress, so it only signals that storage changed for this product.
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestReachAndSellProduct,
            destID = productName,
            progress = 0
        });
    }

    public void ReachCoins(int coins)
    {
        Reach("coins", coins);
    }

    public void ReachPopulation(int population)
    {
        Reach("population", population);
    }

    public void ReachEcology(int ecology)
    {
        Reach("ecology", ecology);
        // The difference from DataCore's stored ecology feeds the relative tasks. New 50 against
        // stored 40 sends +10 to progress and disaster tasks, while perfect and cleanup tasks
        // receive the absolute 50.
        var diff = ecology - DataCore.Instance.ecology;
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestEcoProgress,
            progress = diff
        });
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestEcoDisaster,
            progress = diff
        });
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestEcoPerfect,
            progress = ecology,
            isAbsolute = true
        });
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestEcoCleanup,
            progress = ecology,
            isAbsolute = true
        });
    }

    public void VideoAdWatched()
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.miniQuestWatchVideoAD,
            progress = 1,
        });
    }

    public void SellProduct(string productName, int productCount)
    {
        ProcessEvent(new TaskProgressEventArgs
        {
            type = TaskData.eTaskType.sellProduct,
            destID = productName,
            progress = productCount
        });
    }

    public void ExpandTerritory(int territoryID)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.expandMap, destID = territoryID.ToString() });
    }

    public void LearnedTechnology(string technologyName)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.learnTech, destID = technologyName });
    }

    public void UpgradedTechnology(string technologyName)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.upgradeTech, destID = technologyName });
    }

    public void ResearchedHiddenPlace(string placeName)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.researchPlace, destID = placeName });
    }

    public void HelpedFriend()
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.helpFriends, destID = "NULL" });
    }

    public void InvitedFriend(List<string> data)
    {
        // Progress equals the number of entries in the invite list; the list contents are not
        // used.
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.inviteFriend, progress = data.Count, destID = "NULL" });
    }

    public void HolidayFromFriends(int count)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.holidayFromFriends, progress = count, destID = "NULL" });
    }

    public void HolidayToFriends(int count)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.holidayToFriends, progress = count, destID = "NULL" });
    }

    public void InsertGem(TileBuilding build, GemStone stone)
    {
        // The gem argument is not used; only the building id identifies the target.
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.insertGem, destID = build.id });
    }

    public void RepairBuilding(TileBuilding build)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.repairBuilding, destID = build.Name });
    }

    public void SpinWOF()
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.spinWOF });
    }

    public void CollectFlower()
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.miniQuestCollectFlower });
    }

    public void DestroyGarbage()
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.miniQuestDestroyGarbage });
    }

    public void ShowedClickToCompleteWindow()
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.miniQuestClickToComplete });
    }

    public void MakedProfitFromBusiness(string buildName)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.miniQuestMakeProfitFromBusiness, destID = buildName });
    }

    public void ReachedMaxHappiness(string buildUniqueId)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.miniQuestReachMaxHappiness, destID = buildUniqueId });
    }

    public void ReachedAnyHappiness(string buildUniqueId)
    {
        ProcessEvent(new TaskProgressEventArgs { type = TaskData.eTaskType.miniQuestReachAnyHappiness, destID = buildUniqueId });
    }

    /// <summary>
    /// Walks tasks in reverse order, skipping completed tasks except those of mini quests.
    /// Deco-building tasks also react to build events. Social-group tasks need an exact destination
    /// match, and any other task whose type matches hands the event to its special handler.
    /// </summary>
    private void ProcessEvent(TaskEventArgs args)
    {
        foreach (BaseTask t in quests.GetTasksReversed().Where(t => !t.isComplete || t.quest.isMiniQuest).Cast<BaseTask>())
        {
            // The buildData indexer is reached only after the two type checks pass, so only build
            // events look up the destination name.
            if (t.type == TaskData.eTaskType.buildAnyDeco && args.type == TaskData.eTaskType.build && DataCore.Instance.buildData[args.destID].BuildType == BuildingTypeEnum.DECOR)
            {
                t.progress++;
                t.baseQuest.SetState(eState.PROGRESS);

                // When the quest does not complete, its progress is shown in the quest scroll
                // instead.
                if (!t.baseQuest.TryComplete())
                    SceneControl.Instance.mainUIController.guiQuestsScroll.ShowProgress(t);
            }

            // This branch handles group-join events with a simple increment; every other matching
            // type goes to the task's special handler below.
            if (t.type == TaskData.eTaskType.joinToSocialGroup && t.type == args.type)
            {
                if (args.destID != null && t.destID == args.destID)
                {
                    t.progress++;
                    t.baseQuest.SetState(eState.PROGRESS);

                    if (!t.baseQuest.TryComplete())
                        SceneControl.Instance.mainUIController.guiQuestsScroll.ShowProgress(t);
                }
            }
            else if (t.type == args.type)
            {
                ((QuestTaskSpecial)t.special).ProcessEvent(args);
            }
        }
    }

    private void Reach(string destId, int val)
    {
        // Reach events carry an absolute value for a named target such as coins or population, not
        // an increment.
        ProcessEvent(new TaskReachEventArgs { type = TaskData.eTaskType.reach, destID = destId, val = val });
    }

    #region PublicMethods

    /// <summary>
    /// The quest collections are created before the generators, and the generators receive this
    /// manager. The holiday subscription made here stays in place until Shutdown removes it.
    /// </summary>
    public QuestManager()
    {
        quests = new QuestCollection();

        _completeQuests = new CompleteQuests();
        PrepareMiniQuestGenerators();

        // Holiday state changes add new quests, but only after loading is finished.
        HolidayEvent.StateChanged += HolidayEvent_StateChanged;
    }

    #endregion

    #region Fields

    public const string WOF_DISCOVER_QUEST = "l5q7";
    public const string WOF_SPIN_QUEST = "l5q8";

    public Dictionary<string, TaskData> taskDatas { get; private set; }

    public Dictionary<string, QuestData> questDatas { get; private set; }

    public QuestData[] questDataList { get; private set; }

    private Dictionary<string, MiniQuestData> miniQuestDatas;

    public QuestCollection quests { get; private set; }
    private Dictionary<string, List<QuestData>> questChildrens;

    public List<QuestBuildLevel> questBuildLevels;

    /// <summary>
    /// Exposes the completed-quest collection through the IList interface, backed by the same
    /// object as the private field.
    /// </summary>
    public IList<string> completeQuests { get { return _completeQuests; } }
    private CompleteQuests _completeQuests;

    /// <summary>
    /// количество авто генерации отчапанных миникестов (реген при заходе в игру и если ничего нет тогда генерим для старых сохранений)
    /// </summary>
    private int autoQuestGenerateCounter;

    #endregion

    #region Events

    public event Action<IEnumerable<IQuest>> QuestsAdded;

    public event Action<IQuest, eState> QuestStateChanged;

    public event Action<IQuest> QuestVisibiltyChanged;

    public event Action<IQuestTask> QuestTaskComplete;

    public event Action<IQuest> QuestComplete;

    public event Action<IQuest> QuestRemoved;

    public event Action<ICancelableQuest> CancellableStatusChanged;

    #endregion

    #region Properties

    /// <summary>
    /// A holiday quest counts as shown only while the holiday event is running. It needs either a
    /// completed quest whose data is marked holiday, or an active holiday quest whose pre-dialogue
    /// was viewed.
    /// </summary>
    public bool IsHolidayQuestShown
    {
        get
        {
            if (!HolidayEvent.isStarted)
                return false;

            // Completed ids missing from questDatas are skipped rather than looked up, which
            // avoids a missing-key exception.
            if (_completeQuests.Exists(q => questDatas.ContainsKey(q) && questDatas[q].isHoliday))
                return true;

            return quests.Exists(q => q.isHoliday && q.preDialogueViewed);
        }
    }

    #endregion

    #region Other

    public void Shutdown()
    {
        HolidayEvent.StateChanged -= HolidayEvent_StateChanged;
    }

    private void HolidayEvent_StateChanged()
    {
        // Holiday changes that arrive before loading is finished are ignored, not queued.
        if (!isLoaded)
            return;

        AddNewQuests();
    }
    #endregion

    GameProgress mGameProgress;
    bool isOldQuestsLoading = false;

    /// <summary>
    /// Parses the tables from the property list in dependency order: questDataList is built from
    /// questDatas, and the three init helpers run only after all tables are filled.
    /// </summary>
    public void LoadData(Hashtable plist)
    {
        taskDatas = TaskData.ParseTasks(plist);
        questDatas = QuestData.ParseQuests(plist);
        questDataList = questDatas.Values.ToArray();
        miniQuestDatas = MiniQuestData.ParseMiniQuests(plist);

        Init_questChildrenNames();
        Init_questBuildLevels();
        InitSecretLabAdditionalData();
    }
}
