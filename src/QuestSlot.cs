/*
 * Shows one quest in the all-quests list. Awake hides every optional part. SetData then turns on
 * the parts for the quest's state: canceled and waiting to regenerate, a hidden mini-quest, new,
 * timed or complete. UpdateInfo rebuilds the slot by running both again. It is used after a
 * cancel, after a speed-up, when the regeneration timer runs out, and halfway through the flip in
 * Rotating. Update keeps the quest timer and the regeneration countdown labels current.
 * ShowQuestInfo handles a tap: it reveals a hidden quest, or opens its dialog or completion
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestSlot : MonoBehaviour
{
    #region main

    public IQuest Quest
    {
        get
        {
            return quest;
        }
    }

    public GUIWndAllQuest window;

    public tk2dTextMesh lblTwoRewardsFirst;
    public tk2dSprite iconTwoRewardsFirst;
    public tk2dTextMesh lblTwoRewardsSecond;
    public tk2dSprite iconTwoRewardsSecond;

    public tk2dTextMesh lblOneReward;
    public tk2dSprite iconOneReward;

    public tk2dTextMesh lblTimer;
    public tk2dTextMesh lblNewQuestTimer;
    public tk2dTextMesh lblSpeedUpCost;
    public GameObject goTwoRewards;
    public GameObject goOneReward;
    public GameObject goNew;
    public GameObject goTimer;
    public GameObject goComplete;
    public GameObject goDenied;
    public GameObject goWaitForNewQuest;
    public GameObject goNewMiniquestIcon;

    public GameObject OneTask;
    public TaskIcon OneTaskIcon;
    public GameObject TwoTasks;
    public TaskIcon[] TwoTasksIcons;
    public GameObject ThreeTasks;
    public TaskIcon[] ThreeTasksIcons;

    public tk2dSprite iconExampleExp;
    public tk2dSprite iconExampleRubie;
    public tk2dSprite iconExampleCoin;
    public tk2dSprite iconExampleSpin;
	public tk2dSprite iconExampleHolidayMoney;

    IQuest quest;
    
    /// <summary>
    /// Starts at a value no timer reaches, so the first Update always writes the timer label.
    /// </summary>
    int prevTimerValue = -100;

    public GameObject frame;

    public float ROTATION_TIME = 1.0f;

    /// <summary>
    /// While this holds a coroutine, ShowQuestInfo ignores taps. Rotating clears it when it ends.
    /// </summary>
    Coroutine rotating = null;

    #endregion

    /// <summary>
    /// Also called by UpdateInfo, so that SetData starts from a blank slot every time.
    /// </summary>
    private void Awake()
    {
        goTwoRewards.SetActive(false);
        goOneReward.SetActive(false);

        goNew.SetActive(false);
        goTimer.SetActive(false);
        goComplete.SetActive(false);
        goDenied.SetActive(false);
        goWaitForNewQuest.SetActive(false);

        OneTask.SetActive(false);
        TwoTasks.SetActive(false);
        ThreeTasks.SetActive(false);

        goNewMiniquestIcon.gameObject.SetActive(false);
    }

    public void SetData(IQuest _quest)
    {
        quest = _quest;
              
        frame.name = "guiQuest_" + quest.name;
        
        // A canceled quest shows only the waiting panel, with the speed-up ruby cost and the time
        // until regeneration.
        if (quest.IsCancelable() && quest.cancelable.Canceled)
        {
            goWaitForNewQuest.SetActive(true);
            Utilities.setText(lblSpeedUpCost, DataCore.Instance.cancelMiniQuestRubies);
            Utilities.setText(lblNewQuestTimer,Utilities.timeFromInt((int)quest.cancelable.SecondsLeftToRegen, Utilities.TimeFormat.HH_MM_SS));
            return;
        }
        else if (quest.isMiniQuest && !quest.visible)
        {
            //hide slot
            if (frame.transform.parent == transform)
                frame.SetActive(false);
            else
                frame.transform.parent.gameObject.SetActive(false);
            // A hidden mini-quest shows only the new-mini-quest icon until a tap reveals it.
            goNewMiniquestIcon.SetActive(true);
            return;
        }
        else
        {
            if (frame.transform.parent == transform)
                frame.SetActive(true);
            else
                frame.transform.parent.gameObject.SetActive(true);
        }

        SetIcons();

        SetReward();

        // Hidden mini-quests have already returned, so for a mini-quest this flag is false at this
        // point. For other quests it means state NEW. A new quest skips the denied, complete and
        // timer markers.
        bool goNewLogicCondition = false;

        if (quest.isMiniQuest)
        {
            goNewLogicCondition = !quest.visible;
        }
        else
        {
            goNewLogicCondition = quest.state == QuestManager.eState.NEW;
        }


        goNew.SetActive(goNewLogicCondition);

        if (goNewLogicCondition) return;
        
        goDenied.SetActive(quest.IsCancelable());
        goComplete.SetActive(quest.IsComplete());

        if (quest.IsComplete()) return;

        goNew.SetActive(quest.state == QuestManager.eState.NEW);
        // The timer appears only for quests that have been started and have a positive timer.
        goTimer.SetActive(quest.state != QuestManager.eState.NEW && quest.timer > 0);
    }

    /// <summary>
    /// Exactly one of the one-, two- or three-task layouts is shown, matching the task count. Any
    /// other count, including zero, throws.
    /// </summary>
    void SetIcons()
    {
        transform.rotation = Quaternion.identity;

        OneTask.SetActive(quest.tasks.Count == 1);
        TwoTasks.SetActive(quest.tasks.Count == 2);
        ThreeTasks.SetActive(quest.tasks.Count == 3);


        switch (quest.tasks.Count)
        {
            case 1:
                OneTaskIcon.setIcon(quest.tasks[0]);
                break;
            case 2:
                TwoTasksIcons[0].setIcon(quest.tasks[0]);
                TwoTasksIcons[1].setIcon(quest.tasks[1]);
                break;
            case 3:
                ThreeTasksIcons[0].setIcon(quest.tasks[0]);
                ThreeTasksIcons[1].setIcon(quest.tasks[1]);
                ThreeTasksIcons[2].setIcon(quest.tasks[2]);
                break;
            default:
                throw new System.Exception("Quest " + quest.name + " has more than 3 tasks!");
        }
    }

    /// <summary>
    /// The single-reward layout is always used. Coins, rubies, spins and holiday money copy the
    /// sprite of their example icon. Any other reward must have a name, otherwise this throws, and
    /// its sprite comes from the reward's image.
    /// </summary>
    void SetReward()
    {
        goOneReward.SetActive(true);
        goTwoRewards.SetActive(false);
        
        // Starts from the coin example's collection and scale, so that a reward image switched
        // into the icon inherits them.
        iconOneReward.Collection = iconExampleCoin.Collection;
        iconOneReward.scale = iconExampleCoin.scale;
        switch (quest.reward.type)
        {

            case QItemType.Coins:
                SetOneIconSprite(iconExampleCoin);
                break;            
            case QItemType.Rubies:
                SetOneIconSprite(iconExampleRubie);
                break;
            case QItemType.Spins:
                SetOneIconSprite(iconExampleSpin);
                break;
			case QItemType.HolidayMoney:
				SetOneIconSprite(iconExampleHolidayMoney);
				break;
            default:
                if (string.IsNullOrEmpty(quest.reward.name))
                    throw new Exception(string.Format("Invalid quest({0}) reward({1})", quest.name, quest.reward));
                Render.SwitchSprite(iconOneReward, quest.reward.GetImage());
                break;
        }

        Utilities.setText(lblOneReward, quest.reward.count);
        goOneReward.GetComponentInChildren<AlignObjects>().ForceAlign();
    }

    void SetOneIconSprite(tk2dSprite sprite)
    {
        iconOneReward.Collection = sprite.Collection;
        iconOneReward.spriteId = sprite.spriteId;
        iconOneReward.scale = sprite.scale;
    }

    public void ShowQuestInfo()
    {
        
        // The first tap on a hidden mini-quest only reveals it. It logs analytics, regenerates
        // people, refreshes the quest list and plays the slot's animation if there is one. It does
        // not open a dialog.
        if (quest.isMiniQuest && !quest.visible)
        {
            quest.visible = true;
            Analytics.AutoquestGet(quest);
            Render.Getlayer_Humans().GeneratePeople();
            GUIQuests.FastUpdateQuestList();
            if (GetComponent<Animation>() != null)
                GetComponent<Animation>().Play();
            return;
        }

        if (rotating != null) return;

        if (quest.IsCancelable() && quest.cancelable.Canceled) return;

        // Any other quest that is not yet visible is revealed the same way before its window
        // opens.
        if (!quest.visible)
        {
            quest.visible = true;
            Analytics.AutoquestGet(quest);
            Render.Getlayer_Humans().GeneratePeople();
            GUIQuests.FastUpdateQuestList();
        }

        if (quest.IsComplete())
            quest.ShowCompleteWindow();
        else
            quest.ShowDialog();

        window.UpdateData();
    }

    
   

    /// <summary>
    /// Cancels the quest, then rebuilds the slot, which now shows the waiting panel.
    /// </summary>
    public void DenieQuest()
    {
        quest.cancelable.Cancel();
        UpdateInfo();
    }

    public void UpdateInfo()
    {
        Awake();
        SetData(quest);
    }
    
    /// <summary>
    /// The timer label is rewritten only when curTimer changes. When the regeneration countdown
    /// reaches zero, the slot is rebuilt so that the waiting panel can go away.
    /// </summary>
    void Update () 
    {
        if (quest.timer > 0 && prevTimerValue != quest.curTimer)
        {
            Utilities.setText(lblTimer, Utilities.timeFromInt(quest.curTimer, Utilities.TimeFormat.HH_MM_SS));
            
            prevTimerValue = quest.curTimer;
        }

        if (goWaitForNewQuest.activeInHierarchy)
        {
            Utilities.setText(lblNewQuestTimer, Utilities.timeFromInt((int)quest.cancelable.SecondsLeftToRegen, Utilities.TimeFormat.HH_MM_SS));
            if ((int)quest.cancelable.SecondsLeftToRegen <= 0)
            {
                UpdateInfo();
            }

        }
      
    }

    /// <summary>
    /// The callback runs only on success. It does the same reveal work as a tap, then rebuilds the
    /// slot and refreshes the window's labels.
    /// </summary>
    void SpeedUp()
    {
        quest.cancelable.SpeedUpRegen((answer) =>
        {
            if (answer)
            {
                Analytics.AutoquestGet(quest);
                Render.Getlayer_Humans().GeneratePeople();
                GUIQuests.FastUpdateQuestList();

                UpdateInfo();
                window.UpdateLabels();
            }
        });
    }

    /// <summary>
    /// Flips the slot around its vertical axis by setting x scale to the absolute value of
    /// cos(phase / ROTATION_TIME · π). With ROTATION_TIME 1, the scale is 0.707 at 0.25 s and near
    /// zero at 0.5 s. The slot is rebuilt at that edge-on point so the new content appears as it
    /// widens back to 1.
    /// </summary>
    IEnumerator Rotating()
    {
        float scale = 1;
        float phase = 0;
        while (phase / ROTATION_TIME < 0.5f)
        {
            phase += Time.deltaTime;
            scale = Mathf.Abs(Mathf.Cos(phase / ROTATION_TIME * Mathf.PI));
            transform.localScale = new Vector3(scale, 1, 1);
            yield return new WaitForEndOfFrame();
        }

        // The scale is reset before the rebuild so that UpdateInfo works on an unflipped
        // transform.
        transform.localScale = Vector3.one;
        UpdateInfo();

        while (phase / ROTATION_TIME < 1.0f)
        {
            phase += Time.deltaTime;
            scale = Mathf.Abs(Mathf.Cos(phase / ROTATION_TIME * Mathf.PI));
            transform.localScale = new Vector3(scale, 1, 1);
            yield return new WaitForEndOfFrame();
        }
        
        transform.localScale = Vector3.one;
        rotating = null;
    }
}
