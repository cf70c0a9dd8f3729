/*
 * Runs a quest whose tasks come from an AutoQuestData record. Init copies that record's quest data
 * and task list and looks up an optional mini-quest entry by name in the manager's table; that
 * entry then supplies the localized name and description text. Start rebuilds the task list from
 * the stored task data. Restore and Store persist the quest data and the mini-quest name, then
 * hand over to the base class. On completion an invisible quest removes itself, and the completion
 * window is chosen by the first task's type.
 */
using System.Collections.Generic;

partial class QuestManager
{
    abstract class AutoQuest : BaseQuest
    {
        /// <summary>
        /// Used by RecreateTasks to rebuild the task list. Store and Restore here do not write or
        /// read it, so it holds only what Init assigned.
        /// </summary>
        protected List<TaskData> taskDatas { get; private set; }
        internal MiniQuestData miniQuestData { get; private set; }

        /// <summary>
        /// With null data, Init is skipped and the quest data stays unset until Restore assigns it.
        /// </summary>
        public AutoQuest(QuestManager manager, AutoQuestData data = null): base(manager)
        {
            if(data != null)
                Init(data);
        }


        protected void Init(AutoQuestData aqData)
        {
            this.data = aqData.questData;

            this.taskDatas = aqData.taskDatas;
            // This lookup uses the indexer, while Restore uses TryGetValue. A null or empty name
            // leaves miniQuestData null, and the text properties then fall back.
            if(!string.IsNullOrEmpty(aqData.miniQuestName))
                this.miniQuestData = this.manager.miniQuestDatas[aqData.miniQuestName];
        }

        public override string localizedName
        {
            get
            {
                return (miniQuestData != null) ? miniQuestData.localizedName : string.Empty;
            }
        }

        public override string localizedDescription
        {
            get
            {
                string s = (miniQuestData != null) ? miniQuestData.localizedDescription : string.Empty;

                // Only the eco-beauty task type gets a substitution: "<DecorName>" is replaced by
                // the localized name of the building whose id is the first task's destID. The
                // property reads tasks[0], so the quest needs at least one task.
                switch(this.tasks[0].type)
                {
                    case TaskData.eTaskType.miniQuestEcoBeauty:
                        s = s.Replace("<DecorName>", DataCore.Instance.buildData[this.tasks[0].destID].localizedName);
                    break;
                }

                return s;
            }
        }

        public override string localizedFirstTaskDescription
        {
            get
            {
                return (miniQuestData != null) ? miniQuestData.localizedTaskDescription : tasks[0].localizedDescription;
            }
        }

        protected override BaseTask CreateTask(TaskData data = null)
        {
            return new AutoTask(this, data);
        }

        protected virtual void RecreateTasks()
        {
            tasks.Clear();
            foreach(var str in this.taskDatas)
                tasks.Add(new AutoTask(this, str));
        }

        public override void Restore(IInfoStorage storage)
        {
            data = new QuestData(storage.GetChild("data", true));

            MiniQuestData miniQuest;
            // An unknown or empty name leaves miniQuest null through TryGetValue, so an outdated
            // entry restores without mini-quest text instead of throwing.
            manager.miniQuestDatas.TryGetValue(storage.GetString("miniQuest", string.Empty), out miniQuest);
            miniQuestData = miniQuest;

            base.Restore(storage);
        }
        public override void Store(IInfoStorage storage)
        {
            data.Store(storage.CreateChild("data"));

            if(miniQuestData != null)
                storage.SetNotDefaultValue("miniQuest", miniQuestData.name);

            base.Store(storage);
        }

        public override void Start()
        {
            base.Start();
            // Clears the current tasks and replaces them with one AutoTask per stored task data,
            // in list order.
            RecreateTasks();
        }

        public override bool TryComplete()
        {
            if(base.TryComplete())
            {
                // A completed quest that is not visible is removed from the manager at once, but
                // the call still reports success.
                if(!visible)
                    Destroy();

                return true;
            }
            return false;
        }
        public override void ShowCompleteWindow()
        {
            // The window depends on the first task's type: reach-and-sell, click-to-complete, or
            // the generic completion window for every other type.
            if(this.tasks[0].type == TaskData.eTaskType.miniQuestReachAndSellProduct)
                WindowsController.EnqueueWindow(Prefabs.WndAutoQuestCompleteLight, this, true);
            else if(this.tasks[0].type == TaskData.eTaskType.miniQuestClickToComplete)
                WindowsController.EnqueueWindow(Prefabs.GUIWndAutoQuestTasksLight, this, true);
            else
                WindowsController.EnqueueWindow(Prefabs.WndQuestCompleteLight, this, true);
        }
    }
}
