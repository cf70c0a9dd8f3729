/*
 * Holds the shared behaviour of every quest kind. Read-only properties forward to the quest's data
 * record. The binary Save/Load pair frames the per-quest fields, written through Store and
 * Restore, followed by the task list. Load wraps Restore and each task load in exception handlers,
 * so a damaged entry marks the quest as failed and is skipped instead of ending the load.
 * TryComplete raises the manager's completion event only when the quest passes into the complete
 * state, tracked by _lastIsComplete. InitDynamicData builds tasks from an older save context, and
 * Start sets the countdown and repeat interval from static data.
 */
using System;
using System.IO;
using System.Linq;

using UnityEngine;

partial class QuestManager
{
    abstract partial class BaseQuest : IQuest
    {
        public virtual string      name { get { return data.name; } }
        public string            image { get { return data.image; } }
        public string characterImage { get { return data.characterImage; } }

        public string   dialogStart { get { return data.dialogStart; } }
        public string     dialogEnd { get { return data.dialogEnd; } }
        
        public DateTime   dateEnd   { get { return data.dateEnd; } }
        public string          root { get { return data.root; } }
        public string alternateRoot { get { return data.alternateRoot; } }
        public int            level { get { return data.level; } }
        public int         levelEnd { get { return data.levelEnd; } }
        public int   earnGameMoney  { get { return data.earnGameMoney; } }
        public int   earnRealMoney  { get { return data.earnRealMoney; } }
        public int    holidayMoney  { get { return data.holidayMoney; } }
        public int         earnExp  { get { return data.earnExp; } }
        public int           timer  { get { return data.timer; } }
        public bool     isStoryQuest { get { return data.isStoryQuest; } }
        public bool        isHoliday { get { return data.isHoliday; } }

        public QuestTaskCollection tasks { get; private set; }

        public virtual ICancelableQuest cancelable { get { return null; } }
        public virtual RewardItem      reward { get { return data.reward; } }

        public IQuest  parent     { get; private set; }

        public bool       allowTimer      { get; set; }
        public int        repeatTime      { get; set; }

        /// <summary>
        /// The target is held through a WeakReference together with the tile id. While no reference
        /// is held and an id is known, the getter searches the buildings layer once the renderer is
        /// initialized, then caches the first building with that id through the setter. Assigning
        /// null clears both.
        /// </summary>
        public ITileBuilding ArrowTarget 
        { 
            get 
            {
                if ((mArrowTarget == null) && !targetTileId.IsNullOrEmpty() && Render.IsInitialized)
                {
                    TileLayer layer = Render.Getlayer_Buildings();
                    if(layer != null)
                    {
                        ArrowTarget = layer.FindFirstTile<ITileBuilding>(b => b.id == targetTileId);
                    }
                }

                return (mArrowTarget != null) ? (ITileBuilding) mArrowTarget.Target : null;
            } 
            set
            {
                mArrowTarget = (value != null) ? new WeakReference(value) : null;
                targetTileId = (value != null) ? value.id : null;
            }
        }

        public virtual void Load(IStateLoadContext ctx)
        {
            var reader = ctx.reader;

            // The fence is read first, as WriteFence is written first in Save. Both sides must
            // keep the same order: fence, stored fields, task count, tasks.
            reader.ReadFence();

            try
            {
                this.Restore(reader);
            }
            catch(Exception ex)
            {
                mFailedDuringLoad = true;
                ALNOMEX.Log.ReportException(ex);
            }

            tasks = new QuestTaskCollection();
            int tasksCount = reader.ReadInt32();
            for(int i = 0; i < tasksCount; ++i)
            {
                // The subclass factory creates each task with no data, and task.Load then fills
                // it.
                var task = CreateTask();

                try
                {
                    task.Load(ctx);
                    tasks.Add(task);
                }
                catch(Exception ex)
                {
                    mFailedDuringLoad = true;

                    if(!(ex is ArgumentException && ex.Message.Contains("Quest task data not found")))
                        ALNOMEX.Log.ReportException(ex);
                }
            }

            // Seeds the completion latch, so a quest that is already complete when loaded does not
            // raise the completion event again on the next TryComplete.
            _lastIsComplete = this.IsComplete();
        }
        public virtual void Save(BinaryWriter writer)
        {
            writer.WriteFence();
            
            this.Store(writer);

            writer.Write(tasks.Count);
            foreach(var t in tasks)
                t.Save(writer);
        }

        public virtual void Store(IInfoStorage storage)
        {
            // Restore reads these same keys, so a renamed key must change in both places.
            storage.SetNotDefaultValue("visible",      visible);
            storage.SetNotDefaultValue("state",         (int) state);
            storage.SetNotDefaultValue("viewed",        preDialogueViewed);
            storage.SetNotDefaultValue("targetTileId",  targetTileId);
            storage.SetNotDefaultValue("questTimer",    curTimer);
        }
        public virtual void Restore(IInfoStorage storage)
        {
            visible             = storage.GetBoolean("visible");
            state               = (eState) storage.GetInt32("state");
            preDialogueViewed   = storage.GetBoolean("viewed");
            curTimer            = storage.GetInt32("questTimer");

            // For a visible quest, the time the game was off is subtracted from the saved timer
            // and clamped at zero, and a negative offline value counts as zero. For example, 600
            // saved with 250 seconds offline gives 350, and with 900 seconds offline it gives 0.
            if(visible)
                curTimer = Mathf.Max(0, curTimer - Mathf.FloorToInt((float) Math.Max(0, SceneControl.Instance.coreTime.LastGameOffOnTimeoutSeconds)));

            targetTileId = storage.GetString("targetTileId", null);
        }

        public void ResetState()
        {
            // Task progress is refreshed before the state goes back to DEFAULT and the manager is
            // notified.
            UpdateProgress();
            SetState(eState.DEFAULT);
        }

        internal void SetState(eState newState)
        {
            // The old state is kept so the manager's notification gets the previous state, while
            // the quest already carries the new one.
            var oldState = state;
            state        = newState;

            manager.IssueQuestStateChanged(this, oldState);
        }

        public virtual bool isProductionSubQuest { get { return false; } }
        public virtual bool isUFOQuest           { get { return false; } }
        public virtual bool isSecretLabQuest     { get { return false; } }

		public void UpdateProgress()
		{
            foreach(var t in tasks)
            {
                // The cast requires every task's special to be a QuestTaskSpecial, and a different
                // type throws.
                var task = (QuestManager.QuestTaskSpecial) t.special;
                task.UpdateProgress();
            }
        }

        /// <summary>
        /// Returns true on every call while the quest is complete, but calls IssueQuestComplete
        /// only on the first such call. A false result resets the latch, so completing again later
        /// notifies again.
        /// </summary>
        public virtual bool TryComplete()
        {
            if(this.IsComplete())
            {
                if(!_lastIsComplete)
                {
                    _lastIsComplete = true;
                    manager.IssueQuestComplete(this);
                }

                return true;
            }
            else
            {
                _lastIsComplete = false;
                return false;
            }
        }

        public void Destroy()
        {
            manager.RemoveQuest(this);
        }

        protected void InitDynamicData(SaveContext saveCtx, Func<TaskData, QuestManager.BaseTask> taskConstructor)
        {
            // Restores state, visibility and timer directly from the old-format save context;
            // visibility goes into mVisible rather than through the visible property.
            state   = (eState) saveCtx.state;
            mVisible = saveCtx.bVisible;
            curTimer = saveCtx.timer;

            tasks = new QuestTaskCollection();
            foreach(string taskName in data.tasks)
            {
                TaskData taskData;
                // A task name missing from the manager's table passes null data to the constructor
                // instead of throwing.
                manager.taskDatas.TryGetValue(taskName, out taskData);

                var task = taskConstructor(taskData);

                bool taskCompleted;
                // Saved completion and progress are applied only when the context has an entry for
                // this task name. Otherwise the values set by the constructor stay.
                if(saveCtx.tasks.TryGetValue(taskName, out taskCompleted))
                    task.isComplete = taskCompleted;

                int taskProgress;
                if(saveCtx.taskProgress.TryGetValue(taskName, out taskProgress))
                    task.progress = taskProgress;

                tasks.Add(task);
            }
        }

        public virtual void Start()
        {
            // A static timer of zero or less leaves curTimer as it was restored.
            if(timer > 0)
                curTimer = timer;

            var data = DataCore.Instance;
            // The first task whose type appears in the repeat-time table decides repeatTime. With
            // no match, repeatTime keeps its current value.
            var t = tasks.FirstOrDefault(tt => data.questTaskRepeatTimes.ContainsKey(tt.type));
            int value;
            if(t != null && data.questTaskRepeatTimes.TryGetValue(t.type, out value))
                repeatTime = value;
        }
        public virtual void Update(float DeltaTime, bool bAferPause)
        {}
    }
}
