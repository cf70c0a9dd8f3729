/*
 * Builds the detail window for one quest. SetData resets the quest's state and clones one
 * GUIWndTaskInfo row per task from the hidden taskItem template. It then sizes both frames to the
 * row count and fills in the name, description, dialog or help button and reward. The rows share
 * this window. They read and clear enabledGoToTaskDestination, call CheckQuestForCompletion after
 * a skip, and call ShowComixHappy during the happiness tutorial.
 */
using UnityEngine;
using System;

public class GUIWndTasks : GUIWindow
{
    public GameObject taskItem;
    
    public Transform characterTransform;
    public tk2dSlicedSprite mainFrame;
    public tk2dSlicedSprite mainFrameBG;
    public LocalizeTextField lblName;
    public tk2dTextMesh lblDescription;

    public tk2dTextMesh lblProfitXP;
    public tk2dTextMesh lblProfitValue;
    public tk2dTextMesh lblShowDialog;
    public GameObject[] profitIcons;
    public GameObject iconXP;
    public GameObject btnShowDialog;

    /// <summary>
    /// Set to false by the first row that navigates to its destination, so later Go presses in the
    /// same window are ignored.
    /// </summary>
    public bool enabledGoToTaskDestination = true;
    /// <summary>
    /// Vertical spacing per task row in world units. The frame height is the description panel plus
    /// this value times the row count.
    /// </summary>
    public float taskGeometricSizeY = 0.4f;
    public float descriptionPanelSizeY = 0.4f;

    IQuest quest;

    GUIWndTaskInfo[] taskItems;

    /// <summary>
    /// Row i is placed at the template's y minus taskGeometricSizeY times i, at z -0.09. The
    /// template is hidden once it has been cloned. The first task's type decides the dialog button,
    /// so the quest must have at least one task.
    /// </summary>
    public void SetData(IQuest activeQuest)
    {
        if (activeQuest.name == "l5q8")
        {
            SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestSpinPredialog);
        }

        quest = activeQuest;

        CharacterData.BuildCharacterAbout(characterTransform.gameObject, quest.characterImage, CharacterData.charPresentType.CHARACTER_QUEST);

        quest.ResetState();

        int count = 0;
        taskItems = new GUIWndTaskInfo[quest.tasks.Count];
        foreach (IQuestTask task in quest.tasks)
        {
            GameObject go = UnityEngine.GameObject.Instantiate(taskItem);
            go.transform.parent = transform;
            go.transform.localPosition = new Vector3(taskItem.transform.localPosition.x, taskItem.transform.localPosition.y - taskGeometricSizeY * count, -0.09f);
            taskItems[count] = go.GetComponent<GUIWndTaskInfo>();
            taskItems[count].SetData(task, this);
            count++;
        }

        // The heights are converted to sprite units by dividing by the texel size. With both sizes
        // at 0.4 and three tasks, the content is 1.6 world units tall.
        mainFrame.dimensions = new Vector2(mainFrame.dimensions.x, (descriptionPanelSizeY + (float)count * taskGeometricSizeY) / mainFrame.CurrentSprite.texelSize.y);

        // The window is moved to x and y zero. It is then raised by half the content height, which
        // is 0.8 for three tasks, after the background frame has been placed.
        transform.position = new Vector3(0, 0, transform.position.z);

        // The background sits 20 texels below the main frame and 0.1 behind it. It is 35 sprite
        // units shorter.
        mainFrameBG.transform.position = mainFrame.transform.position + new Vector3(0, -mainFrameBG.CurrentSprite.texelSize.y * 20, 0.1f);
        mainFrameBG.dimensions = new Vector2(mainFrameBG.dimensions.x, (descriptionPanelSizeY + (float)count * taskGeometricSizeY) / mainFrameBG.CurrentSprite.texelSize.y - 35);
        transform.Translate(0, 0.5f * (descriptionPanelSizeY + (float)count * taskGeometricSizeY), 0);

        taskItem.SetActive(false);

        lblName.updateText(quest.localizedName.ToUpper(Localize.GetCulture()));
        Utilities.setText(lblDescription, quest.localizedDescription);
        btnShowDialog.SetActive(quest.HasDialog() && Tutorial.tutorialFinished);
        // Happiness tasks always get a help button that opens the comic. Other quests get a
        // repeat-dialog button only when they have a dialog and the tutorial is finished.
        if (quest.tasks[0].type == TaskData.eTaskType.miniQuestReachAnyHappiness
            || quest.tasks[0].type == TaskData.eTaskType.miniQuestReachMaxHappiness
        )
        {
            btnShowDialog.SetActive(true);
            btnShowDialog.GetComponent<SpriteButton>().selector = "ShowComixHappy";
            Utilities.setText(lblShowDialog, Localize.Text("quest_button_help"));
        }
        else if (quest.HasDialog() && Tutorial.tutorialFinished)
        {
            btnShowDialog.SetActive(true);
            btnShowDialog.GetComponent<SpriteButton>().selector = "ShowDialogAgain";
            Utilities.setText(lblShowDialog, Localize.Text("repeat_dialog"));
        }
        else
        {
            btnShowDialog.SetActive(false);
        }
        

        iconXP.SetActive(quest.earnExp > 0);
        lblProfitXP.gameObject.SetActive(quest.earnExp > 0);
        Utilities.setText(lblProfitXP, quest.earnExp);

        // Quest "l5q7" displays one spin in place of its configured reward.
        RewardItem reward = (quest.name == "l5q7") ? new RewardItem(QItemType.Spins, 1) : quest.reward;
        // Slot 0 covers coins, inventory and product rewards. Slots 1 to 3 cover rubies, spins and
        // holiday money, so profitIcons needs at least four entries.
        profitIcons[0].SetActive((reward.type == QItemType.Coins || reward.type == QItemType.Inventory ||
            reward.type == QItemType.Product));
        profitIcons[1].SetActive((reward.type == QItemType.Rubies));
        profitIcons[2].SetActive((reward.type == QItemType.Spins));
        profitIcons[3].SetActive((reward.type == QItemType.HolidayMoney));

        // For item rewards, the first sprite inside slot 0 is swapped to the reward's own image.
        if (reward.type == QItemType.Inventory || reward.type == QItemType.Product)
            Render.SwitchSprite(profitIcons[0].GetComponentsInChildren<tk2dBaseSprite>()[0], reward.GetImage());

        lblProfitValue.gameObject.SetActive(reward.type != QItemType.None);
        Utilities.setText(lblProfitValue, reward.count);



        Render.Getlayer_Humans().GeneratePeople(false);

        alignObjectGroups();
    }

    /// <summary>
    /// Closes the window when the quest completes, and reports whether it did.
    /// </summary>
    public bool CheckQuestForCompletion()
    {
        if (quest.TryComplete())
        {
            CloseSelf();
            return true;
        }

        return false;

    }

    /// <summary>
    /// Clearing preDialogueViewed lets the quest's dialog play again from the start.
    /// </summary>
    public void ShowDialogAgain()
    {
        CloseSelf();
        quest.preDialogueViewed = false;
        quest.ShowDialog();
    }

    /// <summary>
    /// The tutorial only advances from step 1. The comic scene is scheduled in either case.
    /// </summary>
    public void ShowComixHappy()
    {
        if (!Tutorial.HappyTutorialFinished && Tutorial.HappyTutorialStep == 1)
        {
            SceneControl.Instance.tutorial.HappyTutorialProgress();
        }

        SceneControl.Instance.SceduleLoadScene("comix_tutorial_01");
        
    }
}
