/*
 * Runs a main quest that, when it has a single product task, may be split into a chain of
 * generated production sub-quests. Start calls GenerateSubQuests. When that returns a list, the
 * quest takes the first entry's tasks and the data property reads the first entry's quest data;
 * each completion passes the remaining entries to a new SubQuest. Otherwise tasks come from the
 * quest's static task names. Restore and Store persist the name and the sub-quest list. Update
 * handles timed, repeatable and holiday expiry, and the explicit IOldQuestLoadable.Load rebuilds
 * from an older save format.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using ALNOMEX;

partial class QuestManager
{
    class MainQuest : BaseQuest, IOldQuestLoadable
    {
        /// <summary>
        /// Null or empty means the quest plays its own static tasks. When entries are present,
        /// index 0 is the part currently in play.
        /// </summary>
        protected AutoQuestDataList subDatas;

        public MainQuest(QuestManager manager, QuestData data = null): base(manager)
        {
            this.data = data;
        }

        public override QuestKind kind { get { return QuestKind.Main; } }

        public override bool isMiniQuest    { get { return false; } }
        public override string localizedName        { get { return data.localizedName;          } }
        public override string localizedDescription { get { return data.localizedDescription;   } }
        public override string localizedFirstTaskDescription
        {
            get
            {
                // With sub-quests, the text comes from the quest's original first task in static
                // data (base.data) rather than from the generated split task.
                return (subDatas != null && subDatas.Count > 0) ?
                        manager.taskDatas[base.data.tasks[0]].localizedDescription :
                        tasks[0].localizedDescription;
            }
        }

        protected override QuestData data
        {
            get
            {
                // While the sub-quest list is non-empty, every read through data (name, rewards,
                // timer, tasks) returns the first generated entry's quest data. The setter always
                // writes the base field.
                return !subDatas.IsNullOrEmpty() ? subDatas[0].questData : base.data;
            }

            set
            {
                base.data = value;
            }
        }
        protected override QuestManager.BaseTask CreateTask(TaskData data = null)
        {
            // With sub-quests, every loaded task is built from the first generated task data and
            // the data argument is ignored.
            return subDatas != null ?
                    (QuestManager.BaseTask)new AutoTask(this, subDatas[0].taskDatas[0]) :
                    new MainTask(this, data);
        }

        public override void Restore(IInfoStorage storage)
        {
            string name = storage.GetString("name", null);
            // Throws when no name is stored; BaseQuest.Load catches this and flags the quest as
            // failed.
            if(name.IsNullOrEmpty())
                throw new ArgumentException("Quest data could not be restored.", "name");

            QuestData d = null;
            // When the name is not in static data, the sub-quest list is still read before
            // throwing. After Load catches the error, the data getter and CreateTask can then work
            // from the generated entries.
            if(!manager.questDatas.TryGetValue(name, out d))
            {
                var sub = storage.GetChild("subDatas", true);
                if(sub != null) 
                {
                    subDatas = new AutoQuestDataList();
                    subDatas.Restore(sub);
                }
                
                throw new ArgumentException("Quest not found: " + name);
            }
            
            data = d;

            base.Restore(storage);

            // Any holiday money marks the QuestData instance taken from the manager's table as a
            // holiday quest, which turns on the expiry branch in Update.
            if(holidayMoney > 0)
            {
                data.isHoliday = true;
            }

            var subDatasStorage = storage.GetChild("subDatas", true);
            if(subDatasStorage != null)
            {
                subDatas = new AutoQuestDataList();
                subDatas.Restore(subDatasStorage);
            }

            // The WOF discovery quest sets up its breakdown again on restore, as Start does when
            // the quest is first given.
            if(name == WOF_DISCOVER_QUEST)
                SetWOFBreakdown();
        }
        private void SetWOFBreakdown()
        {
            BackEndRequest.CallWithSession("wheelFortune.needDecorBox", null, null, null);

            // The predicate returns true while the buildings layer or the "quest_house23" building
            // is missing. Once the building is found, it starts a breakdown if none is active,
            // asks friends for help if the current request targets another building, and returns
            // false.
            Timer.NoParamPredicate p = () =>
                {                
                    TileLayerBuildings layer = Render.Getlayer_Buildings();
                    if(layer == null) return true;
                    TileBuilding t = layer.FindFirstTile<TileBuilding>(tt => tt.Name == "quest_house23");
                    
                    if(t == null) return true;
                    
                    if(t.ActiveBreakdown == null)
                        t.WOFBreakdown();
                    
                    if(GameFriendsManager.CurrentAskFriendData.building != t)
                        GameFriendsManager.helpFix_RequestAuto(null, null);
                
                    return false;
                };       
                
            Timer.WaitWhile(SceneControl.Instance, p, 0);
        }
        public override void Store(IInfoStorage storage)
        {
            // name reads through data, so this throws when neither static nor generated data gives
            // a name.
            if(name.IsNullOrEmpty())
                throw new System.InvalidOperationException("Quest data could not be stored. Name is not set.");

            storage.SetValue("name", name);

            base.Store(storage);

            // Only a non-empty list is written, and Restore treats an absent child as no
            // sub-quests.
            if(subDatas != null && subDatas.Count > 0)
                subDatas.Store(storage.CreateChild("subDatas"));
        }

        public override void Start()
        {
            subDatas = GenerateSubQuests(manager, data);

            // With sub-quests, only the first generated entry's tasks are added; later entries
            // wait for TryComplete.
            if(subDatas != null)
            {
                foreach(var t in subDatas[0].taskDatas)
                {
                    tasks.Add(new AutoTask(this, t));
                }
            }
            else
            {
                foreach(string taskName in data.tasks)
                    tasks.Add(new MainTask(this, manager.taskDatas[taskName]));
            }

            // base.Start runs after the tasks are added, so its repeat-time lookup sees them. Its
            // timer comes from data, which may now be the generated entry.
            base.Start();

            if(name == WOF_DISCOVER_QUEST)
            {
                SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestRepairGiven);
                SetWOFBreakdown();
            }
        }

        public override void Update(float DeltaTime, bool bAferPause)
        {
            // Timing runs only while allowTimer is set, and a repeatable quest takes this branch
            // instead of the plain countdown.
            if(allowTimer)
            {
                if(repeatTime > 0)
                {
                    UpdateRepetableQuests(DeltaTime);
                }
                else if(timer > 0 && visible)
                {
                    // Plain timed quest: once less than 0.05 seconds remain, the quest is recorded
                    // as completed, stops timing and is removed.
                    curTimerF -= DeltaTime;
                    if(curTimerF < 0.05f)
                    {
                        allowTimer = false;
                        manager.completeQuests.Add(name);
                        Destroy();
                        return;
                    }
                }
            }

            if(isHoliday)
            {
                var now = DateTime.UtcNow;
                // Remaining time runs to the earlier of the holiday money date and the quest's end
                // date. If the money date is two hours away and the end date five, curTimerF is
                // about 7200. When free currency is off the value is 0, so the quest is destroyed.
                var endDate = (HolidayEvent.moneyDate < dateEnd) ? HolidayEvent.moneyDate : dateEnd;
                curTimerF = (HolidayEvent.isFreeCurrency) ? (float) (endDate - now).TotalSeconds : 0;
                if(curTimerF <= 0)
                {
                    Destroy();
                    return;
                }
            }
        }

        public override bool TryComplete()
        {
            if(base.TryComplete())
            {
                // The name is added only once, however often TryComplete succeeds.
                if(!manager.completeQuests.Contains(name))
                    manager.completeQuests.Add(name);

                if(!isUFOQuest)
                    ShowCompleteWindow();

                // With more than one entry, the finished head is split off. The rest go to a new
                // SubQuest, and this quest keeps a one-entry list holding the finished data, so
                // data and isProductionSubQuest still reflect it. With 4 entries, the SubQuest
                // gets 3, plays the first and keeps 2.
                if(subDatas != null && subDatas.Count > 1)
                {
                    var data = subDatas[0];
                    subDatas.RemoveAt(0);

                    manager.StartQuest(new SubQuest(manager, subDatas), true);
                    subDatas = new AutoQuestDataList(data);
                }

                return true;
            }
            return false;
        }
        public override void ShowCompleteWindow()
        {
            var prefab = Prefabs.WndQuestComplete;
            WindowsController.EnqueueWindow(prefab, this);

            // The window is queued first. The end dialogue opens only if it exists in the dialogue
            // table and the start dialogue was viewed or there is none; quest "l1q3" skips it when
            // breakdowns are disabled.
            if(this.dialogEnd != null && DataCore.Instance.dialogData.ContainsKey(this.dialogEnd))
            {
                if(preDialogueViewed || string.IsNullOrEmpty(dialogStart))
                {
                    if(!UserProfile.BreakdownEnabled && (name == "l1q3"))
                       return;
                    var diallogData = DataCore.Instance.dialogData[this.dialogEnd];
                    GUIWndDialog.Show(diallogData, this.name, true);
                }
            }
        }

        public override bool isProductionSubQuest { get { return subDatas != null && subDatas.Count > 0; } }
        public override bool isUFOQuest { get { return data.tasks.Count > 0 && manager.taskDatas[data.tasks[0]].type == TaskData.eTaskType.UFOProduct; } }
        public override bool isSecretLabQuest { get { return data.isSecretLabQuest; } }

        private void UpdateRepetableQuests(float dTime)
        {
            // Once curTimer is below zero on a visible quest, the quest is hidden, its timer is
            // reset to repeatTime and it is removed from the manager.
            curTimerF -= dTime;

            if(curTimer < 0 && visible)
            {
                visible = false;
                curTimer = repeatTime;
                manager.RemoveQuest(this);
            }
        }

        bool IOldQuestLoadable.Load(SaveContext saveCtx)
        {
            // Old-format mini-quest entries are rejected with an exception.
            if(saveCtx.isMiniQuest)
                throw new InvalidOperationException("Cannot load miniquest");

            if(saveCtx.bVisible)
            {
                // Offline time is taken off the saved timer, with a floor of zero, as in
                // BaseQuest.Restore.
                saveCtx.timer -= Mathf.FloorToInt((float) SceneControl.Instance.coreTime.LastGameOffOnTimeoutSeconds);
                if(saveCtx.timer < 0)
                    saveCtx.timer = 0;
            }

            QuestData data;
            if(manager.questDatas.TryGetValue(saveCtx.name, out data))
            {
                this.data = data;
                
                // Names are collected first and removed afterwards, because removing from
                // saveCtx.tasks while enumerating it would throw.
                var obsoleteTasks = new List<string>();
                foreach(var kv in saveCtx.tasks)
                    if(!manager.taskDatas.ContainsKey(kv.Key))
                        obsoleteTasks.Add(kv.Key);
                        
                foreach(var key in obsoleteTasks)
                {
                    saveCtx.tasks.Remove(key);
                    saveCtx.taskProgress.Remove(key);
                }
                
                // This edits the task list of the QuestData held in the manager's table, not a
                // copy.
                foreach(var key in obsoleteTasks)
                    data.tasks.Remove(key);

                InitDynamicData(saveCtx, td => new MainTask(this, td));
                preDialogueViewed = saveCtx.bPreDialogueViewed;

                return true;
            }

            // Returns false when the quest name is not in static data.
            return false;
        }

        /// <summary>
        /// Returns null whenever splitting does not apply: more than one task, being the root of
        /// another quest, a non-product first task, too few candidate products, or too little work.
        /// Otherwise it returns at least two entries, the first of which keeps the quest's own
        /// identity.
        /// </summary>
        public static AutoQuestDataList GenerateSubQuests(QuestManager manager, QuestData data)
        {
            if(data.tasks.Count > 1)
                return null;

            // A quest that another quest names as its root is never split.
            if(manager.questDatas.Values.Any(qd => qd.root == data.name))
                return null;

            var fullTask = manager.taskDatas[data.tasks[0]];
            if(fullTask.type != TaskData.eTaskType.product)
                return null;

            var d = DataCore.Instance;

            var mainProd = d.productData[fullTask.destID];
            // A candidate has a technology, no holiday name, a build time of at least half the
            // main product's (integer division), and a technology level no higher than the
            // quest's. A main product of 600 s needs candidates of 300 s or more.
            var prods = new List<ProductData>(
                    d.productData.Values.Where(p =>
                        !p.Technology.IsNullOrEmpty() &&
                        p.HolidayName.IsNullOrEmpty() &&
                        (p.BuildingTime >= mainProd.BuildingTime / 2) &&
                        (data.level >= d.technologyData[p.Technology].level)
                        && string.IsNullOrEmpty(p.HolidayName)));

            // The main product must be a candidate, and there must be at least one other.
            if(prods.Count <= 1 || !prods.Contains(mainProd))
                return null;

            // After shuffling, the main product is moved to the front so the first generated entry
            // always produces it.
            prods.SwapShuffle();
            
            int index = prods.IndexOf(mainProd);
            if(index > 0)
            {
                prods.RemoveAt(index);
                prods.Insert(0, mainProd);
            }

            var subDatas = new AutoQuestDataList();
            
            var buildCounts = GetBuildCounts(prods);
            // Ceiling of count over building count. With 10 items and 2 buildings this is (10+1)/2
            // = 5, so the quest is split; with 6 items it is 3 and null is returned.
            if((fullTask.count + buildCounts[mainProd] - 1) / buildCounts[mainProd] <= 3)
                return null;

            // Work budget per building, rounded up: 600 s × 10 items / 2 buildings = 3000 s.
            int timePerBuild = (mainProd.BuildingTime * fullTask.count + buildCounts[mainProd] - 1) / buildCounts[mainProd];
            // Each pass walks the shuffled products and adds one entry per product. Each entry's
            // per-building production time is subtracted from the budget until it is used up.
            while(true)
            {
                ProductData prevProduct = null;
                foreach(var product in prods)
                {
                    prevProduct = product;

                    int cnt = subDatas.Count;
                    // The integer Random.Range excludes its upper bound. With 2 buildings, the
                    // first entry asks for 5 or 6 items, and later entries for 1 to 6.
                    int productCount = UnityEngine.Random.Range(cnt == 0 ? 2 * buildCounts[product] + 1 : 1, 3 * buildCounts[product] + 1);

                    var miniQuest = manager.GetRandomProductionMiniQuestData(new[] { product });
                    int countPerBuilding = (productCount + buildCounts[product] - 1) / buildCounts[product];
                    int productionTimePerBuilding = countPerBuilding * product.BuildingTime;


                    var taskData = new TaskData
                    {
                        type = fullTask.type,
                        destID = product.Name,
                        count = productCount,
                        level = fullTask.level,
                        costSkip = fullTask.costSkip
                    };

                    AutoQuestData quest;
                    // The first entry clones the quest data, keeps the quest's name, roots and
                    // dialogues, and reuses the original task name and image.
                    if(cnt == 0)
                    {
                        quest = new AutoQuestData();
                        quest.questData = data.Clone();

                        quest.questData.name = data.name;

                        quest.questData.root = data.root;
                        quest.questData.alternateRoot = data.alternateRoot;

                        quest.questData.isStoryQuest = data.isStoryQuest;
                        quest.questData.dialogStart = data.dialogStart;
                        quest.questData.dialogEnd = data.dialogEnd;

                        taskData.name = data.tasks[0];
                        taskData.image = fullTask.image;

                        quest.taskDatas = new List<TaskData> { taskData };
                    }
                    else
                    {
                        // Later entries are named "<quest>-<n>" with task "<quest>-<n>_task". They
                        // are built as mini-quests from a random production mini-quest's images
                        // and copy the quest's level range.
                        var name = data.name + "-" + cnt;

                        taskData.name = name + "_task";
                        taskData.image = product.Image;

                        quest = AutoQuestData.GenerateMiniQuest(manager, taskData, miniQuest.image, miniQuest.characterImage, cnt == 0 ? data.earnGameMoney : 0, 0, miniQuest);

                        quest.questData.name = name;
                        quest.questData.level = data.level;
                        quest.questData.levelEnd = data.levelEnd;
                    }

                    subDatas.Add(quest);

                    timePerBuild -= productionTimePerBuilding;
                    if(timePerBuild <= 0)
                        break;
                }

                if(timePerBuild <= 0)
                    break;

                // Reshuffles until the front differs from the last product used, so the same
                // product does not run twice in a row across passes. This ends because at least
                // two products remain.
                do
                {
                    prods.SwapShuffle();
                }
                while(prods[0] == prevProduct);
            }

            // A single entry means no split.
            if(subDatas.Count <= 1)
                return null;

            // Later entries each get the floor share of experience, and the first takes the
            // remainder. For 100 over 3 entries that is 34, 33, 33.
            int totalExp = data.earnExp / subDatas.Count;

            subDatas[0].questData.earnExp = data.earnExp - totalExp * (subDatas.Count - 1);
            for(int i = 1; i < subDatas.Count; ++i)
                subDatas[i].questData.earnExp = totalExp;

            return subDatas;
        }
        private static Dictionary<ProductData, int> GetBuildCounts(IEnumerable<ProductData> products)
        {
            var counts = new Dictionary<ProductData, int>();
            TileLayerBuildings buildingsLayer = Render.Getlayer_Buildings();

            foreach(ProductData product in products)
                counts[product] = Mathf.Max(1, buildingsLayer.FindTiles<ITileBuilding>(b => b.BuildData.Productions.Contains(product.Name)).Count());

            return counts;
        }
    }
}
