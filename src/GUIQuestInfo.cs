/*
 * One row in the quest scroll list. Init binds a quest, picks its icon and back, shows or hides
 * the timer bar, and then applies the quest's state. UpdateQuestState turns state changes into a
 * label, an arrow animation or a timed return to DEFAULT, and scrolls the owner list to this row.
 * Update refreshes the countdown text only when the timer value changes. ShowProgress shows a
 * task's progress as an icon with a count, and ShowWindow and ShowTasksWindow either complete the
 * quest or open its dialog.
 */
using System;
using System.Collections;

using UnityEngine;

public class GUIQuestInfo : MonoBehaviour
{
	
	public IQuest quest {get; private set;}
	
	public tk2dBaseSprite iconBack;
	
	public tk2dSprite icon;
	
	public tk2dSprite arrow;
	
	public tk2dBaseSprite backState;
	
	public LocalizeTextField[] labelsState;
	
	public GameObject barTimer;
	
	public tk2dTextMesh lblTime;
	
	public SpriteFadeInOut fadeInOut;

	public GameObject storeQuestBack;
	
	public GameObject regularQuestBack;

    public GameObject contents;

    public GameObject attentionAnim;

    public tk2dTextMesh lblQuestProgress;

    public GameObject progress;

    public tk2dSprite progressIcon;

    public tk2dSprite progressIconScaler;

    public tk2dTextMesh progressCount;

    public Color progressIncomplete;

    public Color progressComplete;

    public bool interactionEnabled = true;
	
	/// <summary>
	/// Captured in Awake so each arrow tween starts from the layout position and not from a point
	/// mid-tween.
	/// </summary>
	private Vector3 arrowStartPosition;
	private const float ARROW_ANIM_DURATION = 5.0f;
	private const float PROGRESS_STATE_DURATION = 30.0f;
    /// <summary>
    /// NULL differs from every real state, so the first UpdateQuestState call always applies the
    /// state.
    /// </summary>
    private QuestManager.eState prevQuestState = QuestManager.eState.NULL;
	/// <summary>
	/// -100 differs from any positive timer, so the first positive value is always written to the
	/// label.
	/// </summary>
	private int prevTimerValue = -100;

    private Animation attentionAnimation;

    private bool isAnimationWaiting;

    private Action animationCompleteHandler;

	private GUIQuests owner;

    void Awake()
	{
		arrowStartPosition = arrow.transform.localPosition;
		arrow.gameObject.SetActive(false);
		if (fadeInOut == null)
		{
			fadeInOut = GetComponent<SpriteFadeInOut>();
		}

        if (contents != null)
        {
            // Without a contents object, attentionAnimation stays null and PlayAttentionAnimation
            // just runs the callback at once.
            attentionAnimation = contents.GetComponent<Animation>();
        }
	}
	
	public void PlayAttentionAnimation(Action onComplete = null)
	{
        if (attentionAnimation == null)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        if (isAnimationWaiting)
        {
            ALNOMEX.Log.Error("Animation already started");

            if (onComplete != null)
            {
                Timer.Delay(this, 1, onComplete);
            }

            return;
        }

        animationCompleteHandler = onComplete;
        attentionAnimation.Play();

        StartCoroutine(WaitForAnimation());
	}

    private IEnumerator WaitForAnimation()
    {
        isAnimationWaiting = true;
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (attentionAnimation.isPlaying);

        isAnimationWaiting = false;

        if (animationCompleteHandler != null)
        {
            var handler = animationCompleteHandler;
            animationCompleteHandler = null;
            handler();
        }
    }

	void Update()
	{
		if (quest != null)
		{
			// Only positive timers are written; when the timer reaches 0 the label keeps its last
			// text.
			if (quest.curTimer > 0 && lblTime)
			{
                if (prevTimerValue != quest.curTimer)
                {
                    Utilities.setText(lblTime, Utilities.timeFromInt(
                        quest.curTimer,
                        Utilities.TimeFormat.HH_MM_SS | Utilities.TimeFormat.Days));
                    prevTimerValue = quest.curTimer;
                }
			}
		}
	}

	public void Init(IQuest quest)
	{
        this.quest = quest;

        this.owner = SceneControl.Instance.mainUIController.guiQuestsScroll;

		var image = quest.image;

        IQuestTaskData taskData = null;

        // The icon may come from a task instead of the quest. A mini-quest with exactly one task
        // uses that task, and any ISubQuest always uses its first task.
        if (quest.isMiniQuest && quest.tasks.Count == 1)
        {
            taskData = quest.tasks[0];
        }

        if (quest is ISubQuest)
        {
            taskData = quest.tasks[0];
        }

        if (taskData != null)
        {
            var destId = taskData.destID;

            if (string.IsNullOrEmpty(destId) == false)
            {
                // The product image replaces the quest image only when the task's destID is a
                // known product key.
                if (DataCore.Instance.productData.ContainsKey(destId))
                {
                    image = DataCore.Instance.productData[destId].Image;
                }
            }
        }
		
		if (!string.IsNullOrEmpty(image))
		{
			Render.SwitchSprite(icon, image);
		}

		storeQuestBack.SetActive(quest.isStoryQuest);
		regularQuestBack.SetActive(!quest.isStoryQuest);

		storeQuestBack.name = "guiQuest_" + quest.name;
		regularQuestBack.name = "guiQuest_" + quest.name;
		
		// Scales the icon to 60% of the back sprite in both axes.
		Utilities.FixSpriteScaleBasedOnBack(icon, iconBack, 0.6f, 0.6f);
		
		// Timer bar is shown only for a timer of at least 1 when Init runs. Update does not toggle
		// it later.
		barTimer.SetActive(quest.curTimer >= 1);
		
		UpdateQuestState();
	}
	
	/// <summary>
	/// Updates the quest state.
	/// </summary>
	public void UpdateQuestState()
	{
		// The block also re-runs while the previous state is PROGRESS, so each call during
		// PROGRESS restarts the 30-second reset timer. Example: calls at 0 s and 20 s reset the
		// quest at 50 s, not at 30 s.
		if (prevQuestState != quest.state || prevQuestState == QuestManager.eState.PROGRESS)
		{
			gameObject.SetActive(true);
			// always remove coroutines before stopping animations, fixing a bug
			StopCoroutine("WaitAndSwitchStateToDefault");
			StopCoroutine("WaitAndStopArrowAnimation");
			arrow.gameObject.SetActive(false);
            // States other than DEFAULT, NEW and PROGRESS leave the label and arrow unchanged,
            // apart from the arrow being hidden above.
            switch (quest.state)
            {
                case QuestManager.eState.DEFAULT:
                    iTween.Stop(arrow.gameObject);
                    SetStateLabelText(string.Empty);
                    break;
                case QuestManager.eState.NEW:
                    SetStateLabelText("NEW");
                    owner.ScrollToQuest(this);
                    ShowArrowAnimation();
                    break;
                case QuestManager.eState.PROGRESS:
                    SetStateLabelText("PROGRESS");
                    // Coroutines are started by name so that the StopCoroutine calls by name above
                    // can cancel them.
                    StartCoroutine("WaitAndSwitchStateToDefault", PROGRESS_STATE_DURATION);
                    owner.ScrollToQuest(this);
                    break;
            }
            prevQuestState = quest.state;
		}
	}
	
	public void RemoveSelf()
	{
		StopAllCoroutines();
        // Stopping coroutines first keeps a pending ResetState or arrow stop from running against
        // a destroyed row.
        DestroyImmediate(this.gameObject);
	}
	
	private void SetStateLabelText(string text)
	{
		var noText = text.Length == 0;
		// Labels stay hidden while Tutorial.step is 38 or lower, even for NEW or PROGRESS.
		var tutorial = Tutorial.step <= 38;
		backState.gameObject.SetActive(!noText && !tutorial);
		foreach(var label in labelsState)
		{
			label.updateText(Localize.Text(text));
			label.textName = text;
			label.gameObject.SetActive(!noText && !tutorial);
		}
	}
	
	/// <summary>
	/// Shows the arrow.
	/// </summary>
	private void ShowArrowAnimation()
	{
		// The arrow is never shown before the tutorial is finished.
		if (Tutorial.tutorialFinished == false)
			return;

		arrow.gameObject.SetActive(true);
		// A new tween starts only if none is running, so repeated NEW updates do not stack
		// movement.
		if (iTween.Count(arrow.gameObject) < 1)
		{
			arrow.transform.localPosition = arrowStartPosition;
			// Ping-pongs the arrow 0.0625 local units right of its start every 0.5 s until
			// WaitAndStopArrowAnimation stops it.
			iTween.MoveTo(arrow.gameObject, iTween.Hash(
				"x", arrowStartPosition.x + 0.0625f,
				"time", 0.5f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInOutSine,
				"looptype", iTween.LoopType.pingPong));
		}
		StartCoroutine("WaitAndStopArrowAnimation");
	}

    public void ShowProgress(IQuestTask task)
    {
        progress.SetActive(true);

        Utilities.setText(lblQuestProgress, Localize.Text("PROGRESS"));

        if (task.isImageBuilding)
        {
            progressIcon.gameObject.SetActive(false);

            var buildingData = BuildingData.ObjectByName(task.image);

            var level = 0;

            // Upgrade tasks show the building one level below the target. Example: task.level 3
            // sets the animator Level to 2.
            if (task.type == TaskData.eTaskType.upgradeBuild)
            {
                level = task.level - 1;
            }

            var building = AqBuildingsManager.Instance.SpawnBuilding(buildingData.Name);
            building.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, level);
            building.RootGameObject.SetLayerRecursively(progressIcon.gameObject.layer);
            building.RootGameObject.transform.parent = progressIcon.gameObject.transform.parent;
            // The scaler is activated only long enough for its renderer bounds to be read, then
            // hidden again.
            progressIconScaler.gameObject.SetActive(true);
            building.EncapsulateInsideBounds(progressIconScaler.GetComponent<Renderer>().bounds, level);
            progressIconScaler.gameObject.SetActive(false);
            building.RootGameObject.transform.localPosition = progressIcon.transform.localPosition;

            // The spawned preview building is destroyed after 2 seconds.
            Timer.Delay(2f, () => GameObject.Destroy(building.RootGameObject));
        }
        else
        {
            progressIcon.gameObject.SetActive(true);
            Render.SwitchSprite(progressIcon, task.image);
            progressIconScaler.gameObject.SetActive(true);
            Utilities.FixSpriteScaleBasedOnBack(progressIcon, progressIconScaler, 1f, 1f);
            progressIconScaler.gameObject.SetActive(false);
        }

        Utilities.setText(progressCount, string.Empty
            + task.progress
            + "/"
            + task.count);
        // Count turns to the complete color once progress reaches the count. Example: 5/5 uses
        // progressComplete and 4/5 uses progressIncomplete.
        progressCount.color = task.progress < task.count
            ? progressIncomplete
            : progressComplete;

        // Attention plays while progress is at most count. Example: 3/5 and 5/5 play, 6/5 does
        // not.
        if (task.progress <= task.count)
        {
            attentionAnim.GetComponent<Animation>().Play();
        }
    }
	
	/// @brief Waits 5 seconds and stops the arrow animation
	private IEnumerator WaitAndStopArrowAnimation()
	{
		yield return new WaitForSeconds(5.0f);
		iTween.Stop(arrow.gameObject);
		arrow.gameObject.SetActive(false);
	}
	
	/// @brief Waits specified seconds and switches the quest state to default
	/// @param[in] time seconds to wait
	private IEnumerator WaitAndSwitchStateToDefault(float time)
	{
		yield return new WaitForSeconds(time);
		// The reset runs only if UpdateQuestState or RemoveSelf has not stopped this coroutine
		// first.
		quest.ResetState();
	}
	
	/// @brief shows dialog window for the current quest
    public void ShowWindow()
    {
        // Lets the row disable taps; ShowTasksWindow itself does not check this flag.
        if (interactionEnabled == false)
        {
            return;
        }

        ShowTasksWindow();
    }
	public void ShowTasksWindow()
	{
        if (DataCore.Instance.currentMode == DataCore.eModes.NORMAL)
        {
            // Outside NORMAL mode nothing happens. A quest that completes on tap opens no dialog.
            if (this.quest.TryComplete() == false)
            {
                this.quest.ShowDialog();
            }
        }
	}
}
