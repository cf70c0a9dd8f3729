/*
 * Drives the quest-panel badge for mini-quests: it counts new mini-quests, shows a ready icon when
 * one is finished, and flashes a "new task" or "task completed" label. Start registers the
 * component as the static instance, takes the quest scroll from the main UI, and runs UpdateData
 * once. NewQuest and QuestCompleted both recompute the counters through UpdateData before they
 * scroll the owner list and play the label animation. PlayAttentionAnimation pairs with the
 * WaitForAnimation coroutine, which runs at most one callback per animation playback.
 */
using System;
using System.Collections;

using UnityEngine;

public class GUIAllQuestInfo : MonoBehaviour
{
    public GameObject arrow;

    public GameObject iconReady;

    public GameObject newQuestsMarker;

    public tk2dTextMesh lblNewQuestsCount;

    public GameObject newQuestAttention;

    public Animation attentionAnimation;

    public SpriteFadeInOut fadeInOut;

    public GameObject completedCount;

    public tk2dTextMesh lblCompletedCount;

    public GUIQuests owner;

    /// <summary>
    /// Mini-quest count from the previous UpdateData call, compared against the fresh count to
    /// detect additions.
    /// </summary>
    private int newMiniquests;

    /// <summary>
    /// True only when the last UpdateData counted more new mini-quests than the call before it.
    /// NewQuest reads it to decide whether to react.
    /// </summary>
    private bool miniquestAdded;

    /// <summary>
    /// Assigned in Start, not Awake, so code that reads it before this component's Start sees null
    /// or a previous instance.
    /// </summary>
    public static GUIAllQuestInfo instance = null;

    private bool isAnimationWaiting;

    /// <summary>
    /// Callback stored until WaitForAnimation sees the animation stop; cleared before it is
    /// invoked.
    /// </summary>
    private Action animationCompleteHandler;

    private void Awake()
    {
        if (fadeInOut == null)
        {
            fadeInOut = GetComponent<SpriteFadeInOut>();
        }
    }

    private void Start()
    {
        instance = this;
        owner = SceneControl.Instance.mainUIController.guiQuestsScroll;
        instance.UpdateData();
    }

    public void UpdateData()
    {
        var anyMiniquestCompleted = false;

        var newMiniquestCount = 0;

        // Counts are rebuilt from scratch on every call. Example: two mini-quests, one hidden and
        // one in NEW state, give newMiniquestCount 2.
        foreach (var quest in DataCore.questCore.quests.FindAll(q => q.isMiniQuest))
        {
            // A completed quest counts toward the ready icon unless it is hidden, or it is
            // cancelable and has been canceled.
            anyMiniquestCompleted |= quest.visible
                && quest.IsComplete()
                    && !(quest.IsCancelable() && quest.cancelable.Canceled);

            // A hidden mini-quest counts as new even if its state is not NEW.
            if (!quest.visible || quest.state == QuestManager.eState.NEW)
            {
                newMiniquestCount++;
            }
        }

        // The attention marker is cleared here only once no hidden mini-quest remains; otherwise
        // it stays until ShowWindow.
        if (newQuestAttention.activeInHierarchy)
        {
            if (!DataCore.questCore.quests.Exists(q => q.isMiniQuest && !q.visible))
            {
                newQuestAttention.SetActive(false);
            }
        }

        // The ready icon and the attention marker never show together.
        iconReady.SetActive(anyMiniquestCompleted
            && !newQuestAttention.activeInHierarchy);

        lblNewQuestsCount.text = newMiniquestCount.ToString();

        newQuestsMarker.SetActive((newMiniquestCount > 0));

        fadeInOut.alpha = fadeInOut.alpha;

        // The first call at Start compares against 0, so any new mini-quests present at load mark
        // an addition.
        miniquestAdded = newMiniquestCount > newMiniquests;

        newMiniquests = newMiniquestCount;
    }

    public void NewQuest()
    {
        UpdateData();

        if (miniquestAdded == false)
        {
            return;
        }

        owner.ScrollToTop();
        // Attention is raised only when the all-quests window is neither open nor queued.
        if (!WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.WndAllQuest))
        {
            if (DataCore.questCore.quests.Exists(
                q => q.isMiniQuest && !q.visible))
            {
                newQuestAttention.SetActive(true);
                iconReady.SetActive(false);
            }
        }

        Utilities.setText(lblCompletedCount, Localize.Text("quest_panel_new_task"));
        completedCount.GetComponent<Animation>().Play();
    }

    public void QuestCompleted()
    {
        UpdateData();
        owner.ScrollToTop();

        Utilities.setText(lblCompletedCount, Localize.Text("quest_panel_task_completed"));
        completedCount.GetComponent<Animation>().Play();
    }

    private void SetArrowActive(bool active)
    {
        arrow.SetActive(active);
    }

    private void ShowWindow()
    {
        newQuestAttention.SetActive(false);
        UpdateData();
        WindowsController.EnqueueWindow(Prefabs.WndAllQuest);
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

        // A second request while one is waiting does not restart playback. Its callback is passed
        // to Timer.Delay so it is still called.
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
        // do/while waits at least one frame before checking isPlaying.
        isAnimationWaiting = true;
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (attentionAnimation.isPlaying);

        isAnimationWaiting = false;

        if (animationCompleteHandler != null)
        {
            // Copying and clearing first lets the handler start a new animation without its new
            // callback being wiped.
            var handler = animationCompleteHandler;
            animationCompleteHandler = null;
            handler();
        }
    }
}
