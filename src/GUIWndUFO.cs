/*
 * Drives the UFO screen: a scrollable ship whose cargo bays each stand for one UFO quest. Awake
 * maps every UFO quest key to a bay id through the key's last two digits, hands the shared effect
 * objects to each bay, and subscribes to quest events. Each of those events, and each activation,
 * runs UpdateWindow. UpdateWindow recomputes every bay's state from the quest manager and closes
 * the window once all UFO quests are done. A bay press moves its quest through its stages under a
 * lock that the prize, animation or bay-window callback releases. The static currentScrollPage
 * carries the scroll position from one opening to the next.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIWndUFO : GUIWindow
{
    /// <summary>
    /// Stays at -1 until a page is saved, and lasts across window instances. A value of 0 or more
    /// both restores the scroll and suppresses the intro slide in FixSize.
    /// </summary>
    private static int currentScrollPage = -1;

    public Renderer bg;
    public GameObject ufo;
    public Scroll scroll;
    public GameObject positor;
    public GUIUFOCargoBay[] bays;

    /// <summary>
    /// Given in the scroll's pixel units, because SetUpScroll divides a pixel length by it to count
    /// pages.
    /// </summary>
    private const float PAGE_SIZE = 10; // scroll page size

    private Camera _cam = null;
    private QuestManager questCore = null;
    /// <summary>
    /// Indexed by bay id, with slot 0 left empty: ids run from 1 to bays.Length, which is why the
    /// array has one extra entry.
    /// </summary>
    private string[] questKeys;

    public GameObject fireWorksInstance;
    public GameObject readyToUnlockFXInstance;
    public GameObject bubblesFX;
    public GameObject inProgressFXInstance;
    public GameObject readyToLoadFXInstance;
    public GameObject prizeReadyFXInstance;
    public GameObject openFXInstance;
    /// <summary>
    /// Name of the quest reported by the last QuestComplete event, so SetUpBays can treat it as
    /// complete at once.
    /// </summary>
    private string curCompletedName = null;
    public const int UFO_XP_PER_LEVEL = 30000;
    /// <summary>
    /// Blocks further bay presses until the action started by the current press reports back
    /// through UnlockBayBtnPress.
    /// </summary>
    private bool _BayBtnPressLocked = false;
    protected override void Awake()
    {
        // Kept hidden until Start has sized and placed it, so the ship never shows at its unscaled
        // position.
        positor.SetActive(false);
        base.Awake();
        _cam = SceneControl.Instance.guiCamera;
        questCore = DataCore.Instance.questManager;
        questCore.QuestsAdded += OnQuestsAdd;
        questCore.QuestComplete += OnQuestComplete;

        questKeys = new string[bays.Length + 1];
        List<string> qkeys = questCore.questDatas.Where(x => x.Value.isUFOQuest).Select(x => x.Key).ToList();
        if (qkeys.Count > 0)
        {
            foreach (var s in qkeys)
            {
                // A key is used only if it ends in two digits, which give the bay id: a key ending
                // in "07" fills questKeys[7]. Ids of 0 or greater than bays.Length are dropped
                // without a message.
                if (char.IsDigit(s[s.Length - 1]) && char.IsDigit(s[s.Length - 2]))
                {
                    int id = int.Parse(s.Substring(s.Length - 2));
                    if (id > 0 && id < questKeys.Length)
                        questKeys[int.Parse(s.Substring(s.Length - 2))] = s;
                }
                else
                {
                    ALNOMEX.Log.Error("UFO: quest name:" + s + " in incorrect format (must be two digits at end)");
                }
            }
        }
      
        // Every bay shares the same effect objects from this window rather than owning its own.
        foreach (GUIUFOCargoBay bay in bays)
        {
            bay.stateReadyToUnlockFXInstance = readyToUnlockFXInstance;
            bay.bubblesFXInstance = bubblesFX;
            bay.inProgressFXInstance = inProgressFXInstance;
            bay.prizeReadyFXInstance = prizeReadyFXInstance;
            bay.readyToLoadFXInstance = readyToLoadFXInstance;
            bay.openFXInstance = openFXInstance;
        }

        // The window can't be closed in the usual way; only Back and CloseUFO lift this flag.
        closingProhibited = true;
    }

    protected override void Start()
    {
        base.Start();
        // UpdateWindow has to run before FixSize, because FixSize reads the state of the first
        // bay.
        UpdateWindow();
        SetUpScroll();
        FixSize();
        positor.SetActive(true);
    }

    public override void Back()
    {
        closingProhibited = false;
        CloseSelf();
    }

    public override void WindowIsActive()
    {
        base.WindowIsActive();
        scroll.Active = true;
        UpdateWindow();
        DataCore.Instance.CheckNewLevel();
    }

    public override void WindowIsInactive()
    {
        base.WindowIsInactive();
        scroll.Active = false;
    }

    private void SetUpBays()
    {
        foreach (GUIUFOCargoBay bay in bays)
        {
            // A quest counts as complete if it is in completeQuests or was just reported by
            // OnQuestComplete. Fireworks play only when the bay moves to Complete straight from
            // ReadyToLoad, which happens once, on the first refresh after the load.
            if (questCore.completeQuests.Contains(questKeys[bay.id]) || (curCompletedName != null && curCompletedName == questKeys[bay.id]))
            {
                if (bay.state == GUIUFOCargoBay.BayState.ReadyToLoad)
                    bay.ShowFireWorks(fireWorksInstance);
                bay.SetState(GUIUFOCargoBay.BayState.Complete);
            }
            else
            {
                // Quest state decides the bay state: NEW gives ReadyToOpen, PREQUEST_PRIZE_READY
                // gives PrizeReady, and any other active state gives ReadyToLoad or Process
                // depending on stock. A quest that isn't active leaves the bay Closed.
                if (questCore.quests.IsExists(questKeys[bay.id]) && questCore.quests.Find(x => x.name == questKeys[bay.id]).state == QuestManager.eState.NEW)
                {
                    bay.SetState(GUIUFOCargoBay.BayState.ReadyToOpen);
                }
                else if (questCore.quests.IsExists(questKeys[bay.id]) && questCore.quests.Find(x => x.name == questKeys[bay.id]).state == QuestManager.eState.PREQUEST_PRIZE_READY)
                {
                    bay.SetState(GUIUFOCargoBay.BayState.PrizeReady);
                }
                else if (questCore.quests.IsExists(questKeys[bay.id]))
                {
                    if (IsBayReadyToLoad(questKeys[bay.id]))
                        bay.SetState(GUIUFOCargoBay.BayState.ReadyToLoad);
                    else
                        bay.SetState(GUIUFOCargoBay.BayState.Process);
                }
                else
                {
                    bay.SetState(GUIUFOCargoBay.BayState.Closed);
                }
            }

            Poly2DButton b = bay.GetComponent<Poly2DButton>();
            if (b != null)
            {
                // The button's scale follows the ship's scale, which FixSize sets from the screen
                // width.
                b.scale = ufo.transform.localScale.x;
                // The bay id travels as a string and is parsed back in BayBtnPress.
                b.param = bay.id.ToString();
                b.onRelease = BayBtnPress;
                // Closed and Complete bays stay visible but can't be pressed.
                b.active = (bay.state == GUIUFOCargoBay.BayState.ReadyToOpen ||
                bay.state == GUIUFOCargoBay.BayState.Process ||
                bay.state == GUIUFOCargoBay.BayState.ReadyToLoad ||
                bay.state == GUIUFOCargoBay.BayState.PrizeReady);
            }
        }
    }

    private void UnlockBayBtnPress()
    {
        _BayBtnPressLocked = false;
    }

    private void BayBtnPress(string param)
    {
        if (_BayBtnPressLocked)
            return;
        // Every press sets the UFO building on the map to level 1, through UFOUtility.SetUFOLevel.
        UFOUtility.SetUFOLevel();
        int id = int.Parse(param);
        // If no active quest matches the key, the lock stays off and the press only refreshes the
        // window.
        if (questCore.quests.IsExists(questKeys[id]))
        {
            _BayBtnPressLocked = true;
            IQuest q = questCore.quests.Find(x => x.name == questKeys[id]);
            GUIQuests.FastUpdateQuestList();
            // A press on a quest in PREQUEST_PRIZE_READY pays the random prize and moves the quest
            // to DEFAULT; the lock is released when the prize display completes. A press on a NEW
            // quest opens the bay and releases the lock after a fixed 0.5 s. Any other state opens
            // the load or tasks window, which releases the lock when it closes.
            if (q.state == QuestManager.eState.PREQUEST_PRIZE_READY)
            {
                UFOUtility.DeliverPrize(q, UnlockBayBtnPress);
                q.state = QuestManager.eState.DEFAULT;
                // bays is indexed from zero and bay ids from one, so bay n must sit at position
                // n-1 in the array.
                bays[id - 1].SetAnimatorTo(GUIUFOCargoBay.BaloonAnimState.GetPrizeAndSetToInProgress);
            }
            else if (q.state == QuestManager.eState.NEW)
            {
                q.state = QuestManager.eState.PREQUEST_PRIZE_READY;
                bays[id - 1].SetAnimatorTo(GUIUFOCargoBay.BaloonAnimState.OpenBayAndPrizeReady);
                Timer.Delay(this, 0.5f, UnlockBayBtnPress);
            }
            else
            {
                UFOUtility.ShowUFOBayWin(q, UnlockBayBtnPress);
            }

        }
        UpdateWindow();
        // Saves the scroll position so the next opening of the window starts on the same page.
        currentScrollPage = scroll.currentPage;
    }

    /// <summary>
    /// True only if the quest is active and the stock of every task's product is at least that
    /// task's count. For example, a task needing 5 with 3 in storage makes it false. Every task is
    /// checked even after one fails.
    /// </summary>
    private bool IsBayReadyToLoad(string id)
    {
        bool res = false;
        if (questCore.quests.IsExists(id))
        {
            res = true;
            IQuest q = questCore.quests.Find(x => x.name == id);
            foreach (IQuestTask task in q.tasks)
            {
                int haveProductCount = 0;
                if (DataCore.Instance.productStorage.ContainsKey(task.destID))
                    haveProductCount = DataCore.Instance.productStorage[task.destID];
                if (haveProductCount < task.count)
                    res = false;
            }
        }
        return res;
    }

    /// <summary>
    /// The default of 0 only opens the window; a positive id also acts as if that bay had been
    /// pressed.
    /// </summary>
    public void SetData(int bayId = 0)
    {
        if (bayId > 0)
            BayBtnPress(bayId.ToString());
    }

    private void FixSize()
    {
        // Scales the background so its width fills the screen. With orthographicSize 5 and aspect
        // 1.6 the view is 16 units wide, so a background 8 units wide gets scale 2.
        float modelScale = (_cam.orthographicSize * 2) * _cam.aspect / bg.bounds.size.x;
        ufo.transform.localScale = new Vector3(modelScale, modelScale, 1);
        // Half of the amount by which the scaled background is taller than the view. A background
        // 12 units tall scaled to 24 against a view of 10 gives dy = 7.
        float dy = (bg.bounds.size.y * modelScale - _cam.orthographicSize * 2) / 2;
        // The intro slide, which starts 1 unit lower and eases up over 2 s after a 0.5 s delay,
        // plays only when no page is saved and the first bay is still ReadyToOpen. Setting the
        // page to 0 keeps it from playing again.
        if (currentScrollPage >= 0 || bays[0].state != GUIUFOCargoBay.BayState.ReadyToOpen)
        {
            positor.transform.localPosition = new Vector3(0, dy);
        }
        else
        {
            currentScrollPage = 0;
            positor.transform.localPosition = new Vector3(0, dy - 1);
            iTween.MoveTo(positor, iTween.Hash("time", 2f,
                                               "delay", 0.5f,
                                               "y", dy,
                                               "easetype", iTween.EaseType.easeInOutSine));
        }
    }

    private void SetUpScroll()
    {
        // fix for retina
        float pixelSize = _cam.orthographicSize * 2 / _cam.pixelHeight;
        scroll.pixelSize = pixelSize;

        // Height, in pixels, of the background once scaled to the screen width. On a
        // 1024-pixel-wide screen with an 8×12 background this is 1536, which gives 154 pages of
        // 10.
        float modelWidth = _cam.pixelWidth * bg.bounds.size.y / bg.bounds.size.x;
        scroll.pagesCount = Mathf.CeilToInt(modelWidth / PAGE_SIZE);
        scroll.width = _cam.pixelWidth;
        scroll.height = _cam.pixelHeight;
        scroll.pageSize = PAGE_SIZE;
        // The saved page can be restored only after Commit has applied the new size.
        scroll.Commit();

        if (currentScrollPage >= 0)
            scroll.ScrollToPage(currentScrollPage);
    }

    private void OnQuestComplete(IQuest quest)
    {
        // we need this to show fireworks after scroll is done
        curCompletedName = quest.name;
        // The flag set above makes the just-finished bay switch to Complete on this refresh.
        UpdateWindow();
    }

    private void OnQuestsAdd(IEnumerable<IQuest> quests)
    {
        UpdateWindow();
    }

    private void UpdateWindow()
    {
        SetUpBays();
        // The window closes itself as soon as no UFO quest is left unfinished.
        TestForCompletion();
    }

    private void TestForCompletion()
    {
        if (UFOUtility.TestForCompletion())
            CloseUFO();
    }

    private void CloseUFO()
    {
        // Saves the scroll page and lifts the close ban from Awake before closing.
        currentScrollPage = scroll.currentPage;
        closingProhibited = false;
        GUIQuests.FastUpdateQuestList();
        CloseSelf();
    }

    void OnDestroy()
    {
        // The quest manager lives longer than this window, so the handlers have to be removed
        // here, or they would keep running on a destroyed window.
        questCore.QuestsAdded -= OnQuestsAdd;
        questCore.QuestComplete -= OnQuestComplete;
    }

    public static void Show()
    {
        // The window is enqueued only after the UFO asset bundle loads; if loading fails, nothing
        // is shown.
        GUIWndContentLoad.CheckAndLoadBundles(
            new string[] { tk2dABSpriteCollectionData.ToCurrentPlatformSpecificName("ufo") },
        (success) =>
        {
            if (success)
            {
                WindowsController.EnqueueWindow(Prefabs.WndUFO);
            }
        });
    }
}
