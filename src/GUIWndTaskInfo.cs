/*
 * Shows one task row inside the task window. SetData stores the task, its window and its quest. It
 * then draws the task's image, either as a spawned building fitted into a bounds sprite or as a
 * flat sprite. Next it calls Refresh and fires the tutorial's row-shown event. Refresh lays out
 * the completion frames, the progress label, the Go button and the optional Skip button.
 * ShowTaskDestination and SkipTask are the row's button handlers. Both call back into the owning
 * GUIWndTasks, which closes itself when the quest completes or the player navigates away.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIWndTaskInfo : MonoBehaviour
{
    public GameObject frameCompleted;
    public GameObject frameUncompleted;
    public tk2dBaseSprite iconBack;
    public tk2dSprite icon;
    public GameObject completedMark;
    public tk2dBaseSprite progressBack;
    public tk2dTextMesh lblProgress;
    public tk2dTextMesh lblDescription;
    public tk2dTextMesh lblGo;
    public GameObject buttonGo;
    public GameObject buttonSkip;
    public tk2dTextMesh lblSkipCost;
    public GameObject arrow;
    public AlignObjects alignOnButtonSkip;

    /// <summary>
    /// Maps task types to localization keys for the Go button label. Types that are not listed keep
    /// the label text from the prefab.
    /// </summary>
    private static Dictionary<TaskData.eTaskType , string> buttonsText = new Dictionary<TaskData.eTaskType , string>() 
    {{TaskData.eTaskType.build , "quest_button_build"},
    {TaskData.eTaskType.buildAnyDeco , "quest_button_build"},
    {TaskData.eTaskType.expandMap , "quest_button_expand"},
    {TaskData.eTaskType.learnTech , "quest_button_learn"},
    {TaskData.eTaskType.product , "quest_button_produce"},
    {TaskData.eTaskType.researchPlace , "quest_button_research"},
    {TaskData.eTaskType.sellProduct , "quets_button_sell"},
    {TaskData.eTaskType.upgradeBuild , "quest_button_upgrade"},
    {TaskData.eTaskType.helpFriends , "quest_button_help_friends"},
    {TaskData.eTaskType.inviteFriend , "quest_button_invite_friends"}};
    
    private IQuest quest;
    public IQuestTask task { get; private set; }
    /// <summary>
    /// The owning window. Its enabledGoToTaskDestination flag is shared by all of its rows.
    /// </summary>
    GUIWndTasks wnd;

    public tk2dSlicedSprite buildingBoundsSprite;
    public void SetData(IQuestTask data, GUIWndTasks window)
    {    
        task = data;
        wnd = window;
        quest = task.quest;

        // The image name is the destination ID for the two mini-quest types, or when the task has
        // no image. Otherwise it is the task's own image name.
        var isBuilding = data.isImageBuilding || data.type == TaskData.eTaskType.miniQuestMakeProfitFromBusiness
            || data.type == TaskData.eTaskType.miniQuestEcoBeauty;
        var destOrImageName = (data.type == TaskData.eTaskType.miniQuestMakeProfitFromBusiness
            || string.IsNullOrEmpty(data.image)
            || data.type == TaskData.eTaskType.miniQuestEcoBeauty)
            ? data.destID
            : data.image;
        if (isBuilding)
        {
            var bd = BuildingData.ObjectByName(destOrImageName);
            int tilelevel = 0;
            if (data.type == TaskData.eTaskType.upgradeBuild)
            {
                // For an upgrade task the shown building is one level below the target, so level 3
                // shows level 2.
                tilelevel = data.level - 1;//build dependes to 0 lvl
            }

            // When a special tile building is registered for this production, that building is
            // spawned instead of the plain one.
            var special = TileSpecialBuilding.FindByProduction(bd.Name);
            var aqBuilding = AqBuildingsManager.Instance.SpawnBuilding((special != null)
                ? special.TileBuildingName
                : bd.Name);
            {
                aqBuilding.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, tilelevel);
                // The building is put on the bounds sprite's layer and parented to it, then scaled
                // to fit the sprite's collider. Its local z is shifted by -0.1 relative to the
                // sprite.
                aqBuilding.RootGameObject.SetLayerRecursively(buildingBoundsSprite.gameObject.layer);
                aqBuilding.RootGameObject.transform.parent = buildingBoundsSprite.gameObject.transform;
                aqBuilding.EncapsulateInsideBounds(buildingBoundsSprite.boxCollider.bounds, tilelevel);
                aqBuilding.RootGameObject.transform.localPosition += new Vector3(0f, 0f, -0.1f);
            }

            // The flat icon is hidden so that only the spawned building shows.
            icon.mRenderer.enabled = false;
        }
        else if (destOrImageName != null)
        {
            Render.SwitchSprite(icon, destOrImageName);

            // The sprite is scaled to 0.75 of the icon background.
            Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.75f, 0.75f);
        }
        else
            ALNOMEX.Log.Error("quest:" + quest.name + " task:" + this.name + " image key is EMPTY!");


        // These names include the task's name, so each row's Go button and frame can be found by
        // name.
        buttonGo.name = "button_go_" + data.name;
        frameUncompleted.name = "task_frame_" + data.name;
        Refresh();

        DataCore.tutorials.WndTaskInfoShown.Fire(this);
    }

    /// <summary>
    /// Safe to call again after the task changes, as SkipTask does. It recomputes every state from
    /// task.isComplete.
    /// </summary>
    void Refresh()
    {
        Utilities.setText(lblDescription , task.special.localizedDescription);
        bool complete = task.isComplete;
        
        completedMark.SetActive(complete);
        frameCompleted.SetActive(complete);
        frameUncompleted.SetActive(!complete);
        
        buttonGo.SetActive(!complete);

        if (task.type == TaskData.eTaskType.miniQuestReachAnyHappiness 
            || task.type == TaskData.eTaskType.miniQuestReachMaxHappiness
        )
        {
            // While the happiness tutorial is at step 1, happiness tasks hide the Go button. The
            // comic is reached through the window's help button instead.
            if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep == 1)
            {
                buttonGo.gameObject.SetActive(false);
            }
        }
        

        if (buttonSkip != null)
        {
            // Skip is offered for an unfinished task with a positive skip cost. For a story quest
            // the player must also have reached the quest's levelEnd. The cost is doubled when
            // UserProfile.BreakdownEnabled is off, so 5 becomes 10.
            if (!complete && task.costSkip > 0 && (!quest.isStoryQuest || DataCore.Instance.level >= quest.levelEnd))
            {
                buttonSkip.SetActive(true);
                Utilities.setText(lblSkipCost , task.costSkip * (!UserProfile.BreakdownEnabled ? 2 : 1));
            }
            else
            {
                buttonSkip.SetActive(false);
                // With Skip hidden, the Go button moves to the midpoint of the two x positions. Go
                // at 1 and Skip at 3 puts Go at 2.
                buttonGo.transform.localPosition = new Vector3((buttonGo.transform.localPosition.x + buttonSkip.transform.localPosition.x) / 2, buttonGo.transform.localPosition.y, buttonGo.transform.localPosition.z);
            }
        }

        // The progress plate shows only for tasks with a positive target. It is green once the
        // task is complete and red before then.
        progressBack.gameObject.SetActive(task.count > 0);
        progressBack.color = complete ? Color.green : Color.red;
        Utilities.setText(lblProgress, task.progress + "/" + task.count);

        if (alignOnButtonSkip != null)
            alignOnButtonSkip.ForceAlign();

        if (buttonsText.ContainsKey(task.type))
        {
            Utilities.setText(lblGo, Localize.Text(buttonsText[task.type]));
        }
    }

    /// <summary>
    /// The happiness tutorial at step 1 opens the comic instead of navigating. An open or queued
    /// all-quests window is closed first. A reach task for coins then stops without navigating.
    /// Only the first row to pass the window's flag navigates, because the flag is cleared before
    /// the window closes.
    /// </summary>
    void ShowTaskDestination()
    {
        if (task.type == TaskData.eTaskType.miniQuestReachAnyHappiness 
            || task.type == TaskData.eTaskType.miniQuestReachMaxHappiness
        )
        {
            if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep == 1)
            {
                wnd.ShowComixHappy();
                return;
            }
        }


        if (WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndAllQuest))
        {
            WindowsController.Instance.RemoveFromQueue(Prefabs.WndAllQuest);
            WindowsController.Instance.CloseAllWindows();                
        }

        if (task.type == TaskData.eTaskType.reach && task.destID == "coins") return;

        if (!wnd.enabledGoToTaskDestination) return;
        wnd.enabledGoToTaskDestination = false;

        wnd.CloseSelf();

        task.special.ShowDestination();
    }

    /// <summary>
    /// Charges the same doubled-or-not ruby cost that Refresh shows. When the payment is refused,
    /// nothing changes. After a skip the row refreshes and the window tries to complete the quest,
    /// which closes it on success.
    /// </summary>
    void SkipTask()
    {
        if (DataCore.UseRubies(task.costSkip * ((!UserProfile.BreakdownEnabled) ? 2 : 1), true))
        {
            Analytics.QuestSkipTask(quest, task);
            task.Skip();
            Refresh();
            wnd.CheckQuestForCompletion();            
            
        }
    }

  
}
