/*
 * Runs a main quest with generated tasks. Given data, the constructor picks up to three random
 * products that are complex, have their technology available and are not event products, and makes
 * a SecretLabProduct task for each. The task count scales with order limit, build time, the
 * quest's factor, producing buildings and a random factor of 0.9 to 1.1. Start does nothing. Save
 * writes each generated task data next to its task and records a version key in DataVault, which
 * Load uses to decide whether task progress follows. Completion depends on state, not on tasks.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;

partial class QuestManager
{
    class SecretLabQuest : MainQuest
    {
        /// <summary>
        /// Generated task definitions, index-aligned with tasks; Save and Load rely on that
        /// pairing.
        /// </summary>
        List<TaskData> datas;

        const string SL_SAVE_VERSION_DATAVAULT_KEY = "secretLab_quests_saveVersion";
        const int    SL_QUEST_SAVE_VERSION_ADDED_PROGRESS = 1;

        public SecretLabQuest(QuestManager manager, QuestData data = null): base(manager)
        {
            if(data != null)
            {
                this.data = data;
                GenerateTasks();    
            }
        }

        public override QuestKind kind { get { return QuestKind.SecretLab; } }

        public override void Start()
        {}

        protected override BaseTask CreateTask(TaskData data)
        {
            return new MainTask(this, data);
        }

        public override void ShowCompleteWindow()
        {
            if(!WindowsController.isAnyVisible)
                GUIWndSecretLab.Show();
        }

        public override bool isMiniQuest            { get { return false; } }
        public override string localizedDescription { get { return data.localizedDescription; } }
        public override string localizedName        { get { return data.localizedName; } }

        public override void Save(BinaryWriter writer)
        {
            writer.WriteFence();

            this.Store(writer);
            // The count is written as a byte, so it cannot exceed 255; generation makes at most
            // three.
            writer.Write((byte) datas.Count);

            // The version key is set on every save, so later loads know that task state follows
            // each task data.
            DataVault.SetValue(SL_SAVE_VERSION_DATAVAULT_KEY, SL_QUEST_SAVE_VERSION_ADDED_PROGRESS);

            for(int i = 0; i < datas.Count; ++i)
            {
                datas[i].Save(writer);
                tasks[i].Save(writer);
            }
        }
        public override void Load(IStateLoadContext ctx)
        {
            ctx.reader.ReadFence();

            this.Restore(ctx.reader);

            datas = new List<TaskData>();
            int count = ctx.reader.ReadByte();

            // Without the key, entries hold only task data and the tasks keep their default
            // progress.
            bool isNewVersion = DataVault.GetInt32(SL_SAVE_VERSION_DATAVAULT_KEY, 0) >= SL_QUEST_SAVE_VERSION_ADDED_PROGRESS;

            for(int i = 0; i < count; ++i)
            {
                var taskData = new TaskData();
                taskData.Load(ctx);

                datas.Add(taskData);
                tasks.Add(new MainTask(this, taskData));

                if(isNewVersion)
                    tasks[i].Load(ctx);
            }
        }

        private void GenerateTasks()
        {
            datas = new List<TaskData>();

            List<string> potentialProducts = new List<string>();
            foreach(var product in DataCore.Instance.productData)
                if(product.Value.IsComplex() && product.Value.TechAvailable() && !product.Value.IsEventProduct())
                    potentialProducts.Add(product.Key);

            List<string> resultProducts = new List<string>();
            int resultProductCreatedTimes = 0;
            // Draws without replacement until three products are chosen or no candidates remain.
            while(resultProducts.Count < 3 && potentialProducts.Count > 0 && resultProductCreatedTimes < 1000)
            {
                string protudct = potentialProducts[UnityEngine.Random.Range(0, potentialProducts.Count)];
                resultProducts.Add(protudct);
                potentialProducts.Remove(protudct);
            }

            for(int i = 0; i < resultProducts.Count; i++)
            {
                TaskData taskData = GenerateTaskWithProduct(resultProducts[i]);
                datas.Add(taskData);
                tasks.Add(new MainTask(this, taskData));
            }
        }

        private TaskData GenerateTaskWithProduct(string product)
        {
            ProductData productData = DataCore.Instance.productData[product];
            int productMaxOrder = productData.ProductMaxOrder(0);
            float factor = 1f;
            
            // Base factor: an order limit below 2 gives 2.0, below 3 gives 1.3, otherwise 1.
            // Builds longer than three hours scale it by 0.8.
            if(productMaxOrder < 2)
                factor = 2.0f;
            else if(productMaxOrder < 3)
                factor = 1.3f;

            if(productData.BuildingTime > 3600 * 3)
                factor *= 0.8f;

            factor *= data.productsCountFactor;

            int buildingsCount = 0;
            Render.Getlayer_Buildings().AllTiles.ForEach(x => 
            {
                if(x.BuildType == BuildingTypeEnum.PRODUCTION && x.BuildData.Productions.Contains(product))
                    buildingsCount++;
            });

            // With no producing building the count is treated as 1, so the factor never drops to
            // zero here.
            if(buildingsCount <= 0)
                buildingsCount = 1;
                
            buildingsCount *= MAX_AUTOQUEST_COUNT;
            factor *= buildingsCount;
            factor *= UnityEngine.Random.Range(0.9f, 1.1f);

            // The factor is clamped to at least 1 and rounded up, so every task asks for at least
            // one item.
            if(factor < 1.0f)
                factor = 1.0f;

            TaskData taskData = new TaskData
            {
                name = "SeretLabProduct",
                type = TaskData.eTaskType.SecretLabProduct,
                destID = product,
                count = Mathf.CeilToInt(factor)
            };

            return taskData;
        }

        public override bool TryComplete()
        {
            // Completion requires state POSTQUEST_PRIZE_GOT, whatever the task progress. It then
            // records the quest, sends analytics, shows the end dialogue if set, asks the quest
            // core to add new quests and removes itself.
            if(state == eState.POSTQUEST_PRIZE_GOT)
            {
                if(!manager.completeQuests.Contains(name))
                    manager.completeQuests.Add(name);

                Analytics.QuestComplete(name);

                if(!dialogEnd.IsNullOrEmpty())
                    GUIWndDialog.ShowOver(dialogEnd, name);

                DataCore.questCore.AddNewQuests();
                Destroy();

                return true;
            }

            return false;
        }
    }
}
