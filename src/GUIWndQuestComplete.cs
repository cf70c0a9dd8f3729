/*
 * Shows the reward for a finished quest. SetData triggers tutorial steps for specific quest names,
 * holds label updates back, keeps the quest reference while destroying the quest, fills in the
 * texts and reward icons and begins a reward transaction. Close must follow SetData: it fires the
 * label unlock action stored there, commits the transaction and shows the experience effect. It
 * also sends analytics, saves, and returns the game to the play state.
 */
using System;
using ALNOMEX;
using UnityEngine;

public class GUIWndQuestComplete : GUIWndShareable
{
    private IQuest quest;

    public GameObject grpAutoQuest;
    public GameObject grpDefaultQuest;
    
    public Transform characterTransform;
    public LocalizeTextField lblName;
    public tk2dTextMesh lblDescription;
    public tk2dTextMesh lblProfitXP;
    public GameObject iconXP;
    public tk2dTextMesh lblProfitValue;
    public GameObject[] profitIcons;
    public LocalizeTextField lbl_labelOnOkButton;

    private Guid rewardTransactionGuid;
    private Action mLabelsUnlockUpdate;

    public GUIWndQuestComplete()
    {
    }

    private void SetData(IQuest _quest)
    {
        // TUTORIAL

        if(_quest.name == "l5q7")
        {
            SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestRepairFinished);
        }

        if(_quest.name == "l5q8")
        {
            SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.QuestSpinFinished);
        }

        // Проигрываем звук завершения квеста
        AudioManager.PlaySound(AudioManager.SoundID.TASK_COMPLETE, 1f);

        // Откладываем обновление всех лейблов до закрытия окна
        this.mLabelsUnlockUpdate = Render.Instance.LockLabelsUpdate();

        this.quest = _quest;
        // The field keeps the reference, and the quest's name, texts and reward are read below
        // after Destroy.
        _quest.Destroy();
        _quest = null;

        GoogleAnalytics.ChangeScreen("Задание выполнено: " + quest.name);

        CharacterData.BuildCharacterAbout(this.characterTransform.gameObject, quest.characterImage, CharacterData.charPresentType.CHARACTER_QUEST); // Set character about
        this.lblName.updateText(quest.localizedName.ToUpper(Localize.GetCulture()));
        Utilities.setText(this.lblDescription, quest.localizedDescription);

        this.iconXP.SetActive(quest.earnExp > 0);
        this.lblProfitXP.gameObject.SetActive(quest.earnExp > 0);
        Utilities.setText(this.lblProfitXP, quest.earnExp.ToString());

        // Only the display changes for l5q7; the transaction below still uses quest.reward.
        RewardItem rewardItem = (quest.name == "l5q7") // TUTORIAL HACK: show one spin as the reward
            ? new RewardItem(QItemType.Spins, 1, null)
            : quest.reward;

        // Icon slots: 0 is for coins, inventory and products, 1 for rubies, 2 for spins and 3 for
        // holiday money. For inventory and product rewards, slot 0's first sprite is replaced with
        // the item image.
        this.profitIcons[0].SetActive(rewardItem.type == QItemType.Coins ||
            rewardItem.type == QItemType.Inventory ||
            rewardItem.type == QItemType.Product);
        this.profitIcons[1].SetActive(rewardItem.type == QItemType.Rubies);
        this.profitIcons[2].SetActive(rewardItem.type == QItemType.Spins);
        this.profitIcons[3].SetActive(rewardItem.type == QItemType.HolidayMoney);

        if (rewardItem.type == QItemType.Inventory || rewardItem.type == QItemType.Product)
        {
            Render.SwitchSprite(profitIcons[0].GetComponentsInChildren<tk2dBaseSprite>()[0], rewardItem.GetImage());
        }

        this.lblProfitValue.gameObject.SetActive(rewardItem.type != QItemType.None);
        Utilities.setText(this.lblProfitValue, rewardItem.count.ToString());

        // Старт транзакции получения награды.
        this.rewardTransactionGuid = DataCore.Instance.RewardTransactions_Begin(quest.reward);
        
        // For video-ad quests the server is told about the view. On success the video quest data
        // is fetched again, and on error the problem is reported. The analytics event is sent at
        // once, without waiting for the reply.
        if (quest.tasks[0].type == TaskData.eTaskType.miniQuestWatchVideoAD)
        {
            BackEndRequest.CallWithSession(
                "ads.video.view", 
                null, 
                x =>
                {
                    DataCore.questCore.RequestAndFetchVideoQuestData();
                },
                x =>
                {
                    VideoAdManager.ReportProblem(VideoAdManager.VideoAdProblemType.ServerCallbackError, x.ToString());
                }
            );

            Analytics.VideoAdQuestCompleted(quest.reward);
        }

        // Social buttons for special quests.
        this.InitSocialButtons();

        if (quest.name == "l9q9")
        {
            // Last quest in the game - show the contract window.
            WindowsController.EnqueueWindow(Prefabs.WndContract, null, false);
        }

        alignObjectGroups();  
    }

    protected override void Awake()
    {
        base.Awake();
        this.SetSocialButtonsCallback(this.OnToggle);
    }

    /// <summary>
    /// Returns true only for these five quest names.
    /// </summary>
    private static bool IsMainQuest(string questName)
    {
        if (questName == "l6q7" ||
            questName == "l8q6" ||
            questName == "l10q1-S" ||
            questName == "l14q5" ||
            questName == "l17q4")
            return true;

        return false;
    }

    private void InitSocialButtons()
    {
        // && binds tighter than ||, so a null quest always counts as main. Otherwise the quest
        // must be one of the main names and the tutorial must be finished.
        var isMainQuest = quest == null || IsMainQuest(quest.name) && DataCore.tutorialFinished;

        if (isMainQuest)
        {
            SetupCloseOrShareText(lbl_labelOnOkButton);

            SetSocialButtons();
            this.SetPostRewards(SocialRewardType.QuestPost);
        }
        else
        {
            lbl_labelOnOkButton.updateText("Close");

            foreach (var socialToggle in this.socialToggles)
            {
                socialToggle.gameObject.SetActive(false);
            }
        }

        alignObjectGroups();
    }
    
    /// <summary>
    /// After a successful social toggle, rebuilds the button state and the labels.
    /// </summary>
    private void OnToggle(bool success)
    {
        if (!success) return;

        this.InitSocialButtons();
    }

    private void Share()
    {
        this.CloseSelf();
    }

    /// <summary>
    /// The label lock is released first. Experience is read from the quest, and new quests are
    /// added before the reward is committed. The experience effect plays only for a positive
    /// amount.
    /// </summary>
    public override void Close()
    {
        // После отработки окна разблокируем обновление лейблов и обновим их
        mLabelsUnlockUpdate.Fire();

        int experience = 0;

        if (quest != null)
        {
            experience = quest.earnExp;
            quest.Destroy();
        }
        else
        {
            ALNOMEX.Log.Warning("I seems the quest window was closed twice");
        }

        // Окно награды закрыто, обновляем список квестов.
        DataCore.questCore.AddNewQuests();

        // WOF TEMP HACK
        if (quest != null)
        {
            Core.GameFlow.OnQuestCompleted(quest.name, quest.isMiniQuest);
        }

        // Коммитим транзакции по получению награды.
        DataCore.Instance.RewardTransactions_Commit(rewardTransactionGuid);

        // Отображаем анимацию получения опыта
        if (experience > 0)
        {
            ResourceFlyEffect.StartEffect(SceneControl.Instance.touchPosUV, ResourceFlyEffect.ResourceType.expirience, experience, string.Empty);
        }

        if (quest != null && quest.isMiniQuest)
        {
            Analytics.AutoquestComplete(quest);
        }
        else
        {
            Analytics.QuestComplete(quest != null ? quest.name : "undefined_quest");
        }
       
        // This reads quest with the same null check used above.
        if (quest != null && quest.isMiniQuest && quest.tasks[0].type != TaskData.eTaskType.miniQuestClickToComplete && quest.tasks[0].type != TaskData.eTaskType.miniQuestReachAnyHappiness)
        {
            // Cloud save is triggered for mini quests except click-to-complete and
            // reach-any-happiness tasks; SaveState below runs for every quest.
            SceneControl.CloudSaveTrigger(CloudSaveTriggers.Types.autoQuest);
        }

        SceneControl.Instance.SaveState(null);

        base.Close();

        // The previous game state is reset before switching to the play state.
        WindowsController.Instance.ResetPrevGameState();
        GameState.switchTo(new GameStatePlay());
    }
}
