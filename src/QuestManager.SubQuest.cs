/*
 * Runs one link in a production quest chain. The constructor takes the first entry of the given
 * list as its own quest data and keeps the rest. On completion it starts a new SubQuest with the
 * remainder, so the shrinking list passes down the chain. The remaining list is persisted under
 * "subDatas".
 */
using UnityEngine;
using System.Linq;

partial class QuestManager
{
    class SubQuest: AutoQuest, ISubQuest
    {
        AutoQuestDataList subDatas;

        /// <summary>
        /// The passed list is changed in place: its head is removed. An empty remainder leaves
        /// subDatas null, and null input leaves the quest for Restore to fill.
        /// </summary>
        public SubQuest(QuestManager manager, AutoQuestDataList datas = null): base(manager, datas != null ? datas[0] : null)
        {
            if(datas != null)
            {
                datas.RemoveAt(0);
                if(datas.Count > 0)
                    this.subDatas = datas;
            }
        }

        public int SubDatasCount
        {
            get { return this.subDatas != null ? this.subDatas.Count : 0; }
        }

        public override QuestKind kind { get { return QuestKind.SubQuest; } }

        public override bool isMiniQuest { get { return false; } }

        public override void Restore(IInfoStorage storage)
        {
            base.Restore(storage);

            var subDatasStorage = storage.GetChild("subDatas", true);
            if(subDatasStorage != null)
            {
                subDatas = new AutoQuestDataList();
                subDatas.Restore(subDatasStorage);
            }
        }
        public override void Store(IInfoStorage storage)
        {
            base.Store(storage);

            if(subDatas != null)
                subDatas.Store(storage.CreateChild("subDatas"));
        }

        public override bool TryComplete()
        {
            if(base.TryComplete())
            {
                if(!manager.completeQuests.Contains(name))
                    manager.completeQuests.Add(name);
                
                // The remainder is handed on and then cleared, so this quest no longer stores it.
                if(this.subDatas != null)
                {
                    this.manager.StartQuest(new SubQuest(this.manager, this.subDatas), true);
                    subDatas = null;
                }

                ShowCompleteWindow();

                return true;
            }

            return false;
        }
        /// <summary>
        /// Always queues the generic completion window, replacing AutoQuest's choice by task type.
        /// </summary>
        public override void ShowCompleteWindow()
        {
            var prefab = Prefabs.WndQuestComplete;
            WindowsController.EnqueueWindow(prefab, this);
        }

        public override bool isProductionSubQuest { get { return true; } }
    }
}
