/*
 * Shows the first task of an auto-quest in a window: the quest character, the task or product
 * icon, progress, the reward and an action button whose caption depends on the task type and on
 * whether the task is complete. SetData must run first, because it fills the fields that OkSell,
 * ShowTaskDestination and Close read. When the task is already complete, SetData destroys every
 * quest except sell quests and begins a reward transaction, except for click-to-complete tasks.
 * OkSell then commits that transaction, after removing the sold products for sell quests, or sends
 * the player to the task if it is incomplete. Close either queues the light completion window or
 * commits or rolls back the transaction, depending on the task type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIWndAutoQuestTasks : GUIWindow
{
    /// <summary>
    /// Holds the two button captions for one task type, which are passed to
    /// lblButtonOkSell.updateText, and whether the button is shown.
    /// </summary>
    private class ButtonAttributes
    {
        public string IncompleteText;
        public string CompleteText;
        public bool IncompleteVisible;

        public ButtonAttributes(string incompleteText, string completeText, bool incompleteVisible)
        {
            this.IncompleteText = incompleteText;
            this.CompleteText = completeText;
            this.IncompleteVisible = incompleteVisible;
        }
    }

    /// <summary>
    /// Maps each supported task type to its button captions; SetData indexes it with the task type,
    /// so any type outside these nine keys throws KeyNotFoundException. Every entry sets
    /// IncompleteVisible to true.
    /// </summary>
    private static Dictionary<TaskData.eTaskType, ButtonAttributes> ButtonAttrsByQuestType = new Dictionary<TaskData.eTaskType, ButtonAttributes>
    {
        { TaskData.eTaskType.miniQuestClickToComplete, new ButtonAttributes("btnOkSell_click_a", "btnOkSell_Click_b", true) },
        { TaskData.eTaskType.miniQuestReachAndSellProduct, new ButtonAttributes("btnOkSell_SellProduct_a", "btnOkSell_SellProduct_b", true) },
        { TaskData.eTaskType.miniQuestUpgradeHouse, new ButtonAttributes("btnOkSell_upgradeHouse_a", "btnOkSell_upgradeHouse_b", true) },
        { TaskData.eTaskType.miniQuestReachAnyHappiness, new ButtonAttributes("btnOkSell_reachAnyHappines_a", "btnOkSell_reachAnyHappines_b", true) },
        { TaskData.eTaskType.miniQuestReachMaxHappiness, new ButtonAttributes("btnOkSell_reachMaxHappines_a", "btnOkSell_reachMaxHappines_b", true) },
        { TaskData.eTaskType.miniQuestMakeProfitFromBusiness, new ButtonAttributes("btnOkSell_profitFromBusiness_a", "btnOkSell_profitFromBusiness_b", true) },
        { TaskData.eTaskType.miniQuestCollectFlower, new ButtonAttributes("btnOkSell_collectFlower_a", "btnOkSell_collectFlower_b", true) },
        { TaskData.eTaskType.miniQuestDestroyGarbage, new ButtonAttributes("btnOkSell_destroyGarbage_a", "btnOkSell_destroyGarbage_b", true) },
        { TaskData.eTaskType.miniQuestUseUnusedProduction, new ButtonAttributes("btnOkSell_useUnusedProduction_a", "btnOkSell_useUnusedProduction_b", true) },
    };

    public Transform characterTransform;
    public LocalizeTextField lblName;
    
    public tk2dTextMesh lblDescription;

    public tk2dTextMesh lblTaskDescription;

    public LocalizeTextField lblButtonOkSell;
    
    public tk2dTextMesh lblProgress;
    public tk2dTextMesh lblProfitValue;
    public GameObject[] profitIcons;
    public GameObject profitContainer;

    public tk2dSprite iconTask;
    public tk2dBaseSprite iconTaskBack;
    public GameObject completedMark;
    
    public SpriteButton buttonGoTask;
    public Transform coinTransform;
    public GameObject btnShowComixHappy;
    public GameObject btnOkSell;
    
    private IQuest quest;
    private IQuestTask taskData;
    private bool taskCompleted;
    /// <summary>
    /// Assigned only in SetData, when the task is complete and is not click-to-complete; OkSell and
    /// Close commit or roll back this transaction.
    /// </summary>
    private Guid transactionGuid;

    /// <summary>
    /// Works as a one-shot latch: ShowTaskDestination clears it on the first call, so later presses
    /// do nothing.
    /// </summary>
    public bool enabledGoToTaskDestination = true;

    public GUIWndAutoQuestTasks()
    {
    }

    public void SetData(IQuest _quest)
    {
        this.quest = _quest;

        this.quest.ResetState();

        // A quest with no tasks closes the window at once and leaves taskData unset. Close still
        // copes with this, because it checks tasks.Count and taskCompleted stays false.
        if (quest.tasks.Count == 0)
        {
            CloseSelf();
            return;
        }
        
        // Only the first task drives the whole window.
        this.taskData = quest.tasks[0];

        string imagePath = quest.characterImage;
        if (!string.IsNullOrEmpty(imagePath))
            CharacterData.BuildCharacterAbout(characterTransform.gameObject, imagePath, CharacterData.charPresentType.CHARACTER_QUEST);

        string imgIconPath = taskData.image;
        // When destID names a known product, the product's image replaces the task's own image.
        if (!string.IsNullOrEmpty(taskData.destID) && dataCore.productData.ContainsKey(taskData.destID))
        {
            imgIconPath = dataCore.productData[taskData.destID].Image;
        }
        
        
        Render.SwitchSprite(iconTask, imgIconPath);
        Utilities.FixSpriteScaleBasedOnBack(iconTask, iconTaskBack, 0.75f, 0.75f);
		
        // Initialization depending on the completed state.
        taskCompleted = taskData.isComplete;

        this.buttonGoTask.enabled = !taskCompleted;
        completedMark.SetActive(taskCompleted);

        // lblProgress is optional. For an incomplete task with count 10 and progress 3 it reads
        // "3/10"; a count of zero or less leaves the label's text unchanged, and a completed task
        // hides the label.
        if (lblProgress != null)
        {
            if (taskCompleted)
            {
                lblProgress.gameObject.SetActive(false);
            }
            else if (taskData.count > 0)
                Utilities.setText(lblProgress, taskData.progress.ToString() + "/" + taskData.count.ToString());
        }

        QItemType profitIconSet = this.quest.reward.type;
        int profitValue = this.quest.reward.count;

        // A positive reward shows its amount, with icon 0 for Coins and icon 1 for HolidayMoney;
        // any other type shows the number with neither icon. A zero or negative reward hides the
        // whole reward container.
        if (profitValue > 0)
        {
            Utilities.setText(lblProfitValue, profitValue.ToString());
            profitIcons[0].SetActive(profitIconSet == QItemType.Coins);
            profitIcons[1].SetActive(profitIconSet == QItemType.HolidayMoney);
        }
        else
        {
            profitContainer.SetActive(false);
        }

        bool isVisible = ButtonAttrsByQuestType[taskData.type].IncompleteVisible;
        string buttonText = string.Empty;

        if(taskCompleted)
        {
            buttonText = ButtonAttrsByQuestType[taskData.type].CompleteText;
        }
        else
        {
            buttonText = ButtonAttrsByQuestType[taskData.type].IncompleteText;
        }

        // The label's parent is the button itself, so this shows or hides the whole button.
        lblButtonOkSell.transform.parent.gameObject.SetActive(isVisible);

        if (isVisible == true)
        {
            lblButtonOkSell.updateText(buttonText);
        }

        btnShowComixHappy.SetActive(taskData.type == TaskData.eTaskType.miniQuestReachAnyHappiness ||
                                    taskData.type == TaskData.eTaskType.miniQuestReachMaxHappiness);

        // This check runs after the button was made visible above, so in this tutorial step it
        // overrides that result. It applies to the two happiness types and to business profit.
        if ((taskData.type == TaskData.eTaskType.miniQuestReachAnyHappiness ||
             taskData.type == TaskData.eTaskType.miniQuestReachMaxHappiness ||
             taskData.type == TaskData.eTaskType.miniQuestMakeProfitFromBusiness) && 
             !Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep == 1)
        {
            // В туториале нельзя жать на кнопка для выполнения квеста
            btnOkSell.gameObject.SetActive(false);
        }

		
		
        // lblDescription receives the task's special description, while lblTaskDescription
        // receives the quest's description.
        Utilities.setText(this.lblDescription, quest.tasks[0].special.localizedDescription);
        this.lblName.updateText(quest.localizedName.ToUpper(Localize.GetCulture()));
        Utilities.setText(this.lblTaskDescription, quest.localizedDescription);

        // Stat assignments as a result of data changes depending on the $taskCompleted state.
        if (taskCompleted)
        {
            // Destroy a quest only when it is not SELL type and not only push the button.
            if (taskData.type != TaskData.eTaskType.miniQuestReachAndSellProduct)
            {
                // A completed quest is removed as soon as the window opens, except for sell
                // quests, which stay until OkSell has taken the products from storage.
                quest.Destroy();
                GUIQuests.UpdateQuestList();
            }

            // Click-to-complete gets no transaction here; Close instead queues the light
            // completion window for it.
            if(quest.tasks[0].type != TaskData.eTaskType.miniQuestClickToComplete)
            {
                // Begin the reward transaction.
                transactionGuid = dataCore.RewardTransactions_Begin(quest.reward);
            }
        }
    }

    /// <summary>
    /// Runs only once per window because of the latch. In the happiness tutorial step it opens the
    /// comic instead of moving to the destination. Otherwise it closes the window and asks the
    /// task's special object to show where the task is.
    /// </summary>
    private void ShowTaskDestination()
    {
        if(!enabledGoToTaskDestination)
        {
            return;
        }

        enabledGoToTaskDestination = false;

        // The latch is already cleared at this point, so after the comic the button no longer
        // navigates.
        if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep == 1)
        {
            this.ShowComixHappy();
            return;
        }

        if(taskData.type == TaskData.eTaskType.reach && taskData.destID == "coins")
        {
        }
        else
        {
            CloseSelf();
            taskData.special.ShowDestination();
        }
    }

    /// <summary>
    /// Handles three cases. Click-to-complete just closes the window, which makes Close queue the
    /// completion window. A completed task settles the reward. An incomplete task falls through to
    /// ShowTaskDestination.
    /// </summary>
    private void OkSell()
    {
        if(quest.tasks[0].type == TaskData.eTaskType.miniQuestClickToComplete)
        {
            CloseSelf();
        }
        else
        if (taskCompleted)
        {
            // When the quest SELL and button is pressed:
            //  1. productStorage remove
            //  2. quest destroy
            //  3. get reward
            if (taskData.type == TaskData.eTaskType.miniQuestReachAndSellProduct)
            {
                // Removes count units of each task's destID from product storage and logs each
                // sale.
                foreach (IQuestTask t in this.quest.tasks)
                {
                    this.dataCore.productStorage.Remove(t.destID, (int) t.count);
                    Analytics.ProductSell(t.destID, (int) t.count, true);
                }
            }

            // Commits the transaction begun in SetData.
            this.dataCore.RewardTransactions_Commit(transactionGuid);

            Analytics.AutoquestComplete(quest);

            // Destroy auto quest when press button.
            if (taskData.type == TaskData.eTaskType.miniQuestReachAndSellProduct)
            {
                quest.Destroy();
                GUIQuests.UpdateQuestList();
            }

            CloseSelf();
        }
        else
        {
            ShowTaskDestination();
        }
    }

    private void ShowComixHappy()
    {
        if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep == 1)
        {
            SceneControl.Instance.tutorial.HappyTutorialProgress();
        }

        SceneControl.Instance.SceduleLoadScene("comix_tutorial_01");
    }

    /// <summary>
    /// base.Close runs first. The tasks.Count guard covers the empty-quest path from SetData.
    /// Completed sell quests roll the transaction back here, and every other completed type commits
    /// it.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (quest.tasks.Count > 0 && quest.tasks[0].type == TaskData.eTaskType.miniQuestClickToComplete)
        {
            WindowsController.EnqueueWindow(Prefabs.WndQuestCompleteLight, quest, true, null, null);
        }
        else
        if (taskCompleted)
        {
            // Check quest type - commit or rollback
            if (taskData.type == TaskData.eTaskType.miniQuestReachAndSellProduct)
            {
                dataCore.RewardTransactions_Rollback(transactionGuid);
            }
            else
            {
                dataCore.RewardTransactions_Commit(transactionGuid);
            }
        }
    }
}
