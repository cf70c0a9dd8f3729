/*
 * Builds a vertical scrolling column of quest rows from DataCore.questCore.quests and drives a
 * nested HintService that plays attention animations on those rows. Reload counts the rows, sizes
 * and positions the scroll, and then places rows in four ordered passes. After them come the UFO
 * button, the lab button and the mini-quest panel icon, each taking one extra row when present.
 * Existing GUIQuestInfo objects are reused by quest, and those no longer placed are removed.
 * Scroll events then fade rows in or out and enable their input. Start must run before any Reload,
 * because it sets the paddings and the row height that Reload reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

using TimerCtrl = Timer.IControl;
using TaskType = TaskData.eTaskType;

public class GUIQuests : MonoBehaviour
{
	public Scroll scroll;
	public GameObject clonedItem;
	public GameObject sizeQualifier;
	public int topPadding;
	public int bottomPadding;
	public GameObject topArrow;
	public GameObject bottomArrow;
	public float itemSizeSizeCorrection;
	public GUIAllQuestInfo questPanelIcon;
	public GUIUFOButton ufoQuestsButton;
	public GUILaboratoryButton labQuestsButton;

	/// <summary>
	/// Scales the row height below the sizeQualifier's full height; Start sets it to 1.0 on phones
	/// narrower than 1200 pixels, before itemSizeHeight is computed from it.
	/// </summary>
	private float IconsSpacingKoef = 0.925f;

	private float itemSizeHeight;
	private int currentPage;
	private float cameraPixelsHeight;
	private int pagesOnWindow;
	private bool arrowsEnabled;
	private float arrowSizeHeight;
	/// <summary>
	/// Page count of the scroll: one per visible regular quest, plus one each for the mini-quest
	/// icon, the UFO button and the lab button when present.
	/// </summary>
	private int itemsCount;
	private int miniquestCounter;
	private bool ufoQuestPresent;
	private bool labQuestPresent;
	private List<GUIQuestInfo> items;
	private HintService hintService;
	/// <summary>
	/// Becomes 2 when Start halves a tall non-phone camera height, so that Reload can turn the
	/// halved height back into real pixels.
	/// </summary>
	private float iPad3ScaleFactor = 1.0f;

	void Awake()
	{
		clonedItem.SetActive(false);
		items = new List<GUIQuestInfo>();
		hintService = new HintService(this);
		questPanelIcon.fadeInOut.alpha = 0;
	}

	void Start()
	{
		if(Utilities.isDevicePhone() && Screen.width < 1200)
			IconsSpacingKoef = 1.0f;

		cameraPixelsHeight = SceneControl.Instance.guiCamera.pixelHeight;
		// Paddings are scaled from a reference height: 480 pixels on phones and 768 otherwise. On
		// a 960-pixel phone camera, topPadding 40 becomes 80 and the forced bottomPadding of 100
		// becomes 200.
		if(cameraPixelsHeight >= 1536 && !Utilities.isDevicePhone())
		{
			cameraPixelsHeight /= 2;
			iPad3ScaleFactor = 2.0f;
		}
		else if(Utilities.isDevicePhone())
		{
			bottomPadding = 100;
			topPadding = Mathf.FloorToInt(topPadding * cameraPixelsHeight / 480);
			bottomPadding = Mathf.FloorToInt(bottomPadding * cameraPixelsHeight / 480);
		}
		else
		{
			topPadding = Mathf.FloorToInt(topPadding * cameraPixelsHeight / 768);
			bottomPadding = Mathf.FloorToInt(bottomPadding * cameraPixelsHeight / 768);
		}
		currentPage = 0;
		
		arrowSizeHeight = topArrow.GetComponent<Renderer>().bounds.size.y;
		itemSizeHeight = sizeQualifier.GetComponent<Renderer>().bounds.size.y * IconsSpacingKoef;
		// While the scroll is dragged every row fades in; after it stops, only rows inside the
		// window stay visible. onScrollToPage keeps currentPage in step with the scroll.
		scroll.onScrollFullStop += this.SetItemsVisibility;
		scroll.onScrollTouch += this.SetAllItemsVisible;
		scroll.onScrollToPage += this.onScrolledTo;
		
		SceneControl.Instance.ScreenSizeChanged += Instance_ScreenSizeChanged;
	}

	private void Instance_ScreenSizeChanged()
	{
		// Goes through the static UpdateQuestList, so the rebuild runs one second later rather
		// than at once.
		UpdateQuestList();
	}

	void OnEnable()
	{
		hintService.Restart();
	}

	void OnDisable()
	{
		hintService.Stop();
	}

	void OnDestroy()
	{
		hintService.Destroy();
	}

	private void FastUpdate()
	{
		// Skips the rebuild entirely until render layers exist; otherwise it reloads immediately,
		// without the one-second delay.
		if(!Render.IsLayersCreated)
			return;
		
		Reload();
	}
	
	public void HintQuest(IQuest quest) => hintService.Enqueue(quest);
	public void RestartHintService() => hintService.Restart();

	public void UpdateQuestInfo(IQuest quest)
	{
		GUIQuestInfo item = items.Find(qi => qi.quest == quest);
		if (item != null)
            item.UpdateQuestState();

		if (ufoQuestsButton != null)
			ufoQuestsButton.UpdateState();

		if (labQuestsButton != null)
			labQuestsButton.UpdateState();
	}

	public void ShowProgress(IQuestTask task)
	{
		// A task can belong to several quests, so every row containing it is updated.
		var infos = items.FindAll(af => af.quest.tasks.Contains(task));
		foreach (var info in infos)
		{
			info.ShowProgress(task);
		}
		
		// The button flags come from the last Reload, so progress reaches a button only if that
		// Reload found such a quest.
		if (ufoQuestPresent && task.type == TaskType.UFOProduct)
			ufoQuestsButton.ShowProgress(task);
		if (labQuestPresent && task.type == TaskType.SecretLabProduct)
			labQuestsButton.ShowProgress(task);
	}

	public void RemoveQuestInfo(IQuest quest)
	{
		GUIQuestInfo item = items.Find(qi => qi.quest == quest);
		if (item != null)
			item.RemoveSelf();
	}

	public static void UpdateQuestList()
	{
		if (SceneControl.Instance != null
			&& SceneControl.Instance.mainUIController != null
			&& SceneControl.Instance.mainUIController.guiQuestsScroll != null
			)
		{
			// Invoke looks the method up by its string name, so renaming Reload silently stops
			// this delayed rebuild.
			SceneControl.Instance.mainUIController.guiQuestsScroll.Invoke("Reload", 1f);
		}
	}

	public static void FastUpdateQuestList()
	{
		if (SceneControl.Instance != null
			&& SceneControl.Instance.mainUIController != null
			&& SceneControl.Instance.mainUIController.guiQuestsScroll != null
			)
		{
			SceneControl.Instance.mainUIController.guiQuestsScroll.FastUpdate();
		}
	}

	private void Reload()
	{
		// === Base info. ===
		miniquestCounter = DataCore.questCore.quests.FindAll(q => q.isMiniQuest).Count;
		// Old rows are kept aside so AddQuestToScroll can reuse them. Whatever remains here after
		// all passes has no placed quest and is removed.
		var saved_quests = new List<GUIQuestInfo>(items);

		items.Clear();

		itemsCount = 0;
		ufoQuestPresent = false;
		labQuestPresent = false;
		// A quest counts toward the UFO flag first, then the lab flag. Only if it is neither does
		// it count as a row, and only when it is visible and not a mini-quest.
		for (int i = DataCore.questCore.quests.Count - 1; i >= 0; i--)
		{
			var quest = DataCore.questCore.quests[i];
			if (quest.isUFOQuest)
				ufoQuestPresent = true;
			else if (DataCore.questCore.questDatas.ContainsKey(quest.name) && DataCore.questCore.questDatas[quest.name].isSecretLabQuest)
				labQuestPresent = true;
			else if (DataCore.questCore.quests[i].visible && !DataCore.questCore.quests[i].isMiniQuest)
				++itemsCount;
		}

		// Mini-quests share one row, the panel icon. For example, 5 regular visible quests, 3
		// mini-quests and one UFO quest give 5 + 1 + 1 = 7 pages.
		if (miniquestCounter > 0)
			++itemsCount;
		if (ufoQuestPresent)
			++itemsCount;
		if (labQuestPresent)
			++itemsCount;

		// === Calc size and count. ===
		float pixelsToUnitsRatio = SceneControl.guiCameraPixelSize.y;
		scroll.pixelSize = pixelsToUnitsRatio;
		scroll.pagesCount = itemsCount;
		// guiCameraPixelSize is in world units per pixel, so dividing turns the row height into
		// pixels; height and pageSize are both in pixels.
		scroll.pageSize = itemSizeHeight / pixelsToUnitsRatio;
		scroll.height = (cameraPixelsHeight - topPadding - bottomPadding) * iPad3ScaleFactor;
		scroll.width = sizeQualifier.GetComponent<Renderer>().bounds.size.x * 2 / SceneControl.guiCameraPixelSize.x;

		// For example, a 600-pixel window with 80-pixel rows holds 7 whole rows; with 9 pages,
		// arrows and scrolling are enabled.
		pagesOnWindow = Mathf.FloorToInt(scroll.height / scroll.pageSize);
		arrowsEnabled = itemsCount > pagesOnWindow;
		// Centres the window between the paddings, then splits the space left over by whole rows
		// (600 − 7 × 80 = 40 pixels above) evenly above and below.
		scroll.y = (bottomPadding - topPadding) * iPad3ScaleFactor * pixelsToUnitsRatio / 2 + (scroll.height - scroll.pageSize * pagesOnWindow) * pixelsToUnitsRatio / 2;
		scroll.x = 0;
		scroll.transform.Translate(0, scroll.y - itemSizeSizeCorrection * 2 - scroll.transform.position.y, 0);

		scroll.Commit();

		// === Update quests and setup the positions. ===
		var tutorialQuestNames = DataCore.tutorials.GetQuestNames().ToLookup(s => s);

		// Bottom of the window in world units, and y grows upward, so pos 0 is the lowest row.
		// When rows don't fill the window, the offset is raised by the empty slots: with 7 slots
		// and 4 rows it rises by 3 rows, leaving the column flush with the top.
		float offset = -scroll.height / 2 * pixelsToUnitsRatio + (arrowsEnabled ? 0 : pagesOnWindow - itemsCount) * itemSizeHeight;

		// === PHASE 1: Timed and holiday quests. ===

		int pos = 0;
		float y_pos;
		for (var i = 0; i < DataCore.questCore.quests.Count; ++i)
		{
			var quest = DataCore.questCore.quests[i];

			if (quest.visible && !quest.isStoryQuest && !quest.isMiniQuest && (quest.timer > 0 || quest.isHoliday)
				&& !tutorialQuestNames.Contains(quest.name))
			{
				// Each row is centred half a row above its slot's lower edge, and pos counts up
				// through all passes, so pass order sets the vertical order.
				y_pos = offset + (pos + 0.5f) * itemSizeHeight;
				AddQuestToScroll(quest, y_pos, saved_quests);
				++pos;
			}
		}

		// === PHASE 2. ===

		for (var i = 0; i < DataCore.questCore.quests.Count; ++i)
		{
			var quest = DataCore.questCore.quests[i];
			// Reads the first task unguarded, so every quest in the list must have at least one
			// task.
			var looking_for_product = quest.tasks[0].type == TaskType.SecretLabProduct;

			if (quest.visible && !quest.isStoryQuest && !quest.isMiniQuest && quest.timer <= 0
				&& !quest.isHoliday && !tutorialQuestNames.Contains(quest.name) && !quest.isUFOQuest && !looking_for_product)
			{
				y_pos = offset + (pos + 0.5f) * itemSizeHeight;
				AddQuestToScroll(quest, y_pos, saved_quests);
				++pos;
			}
		}

		// === PHASE 3. ===

		// Important quests.
		for (var i = 0; i < DataCore.questCore.quests.Count; ++i)
		{
			var quest = DataCore.questCore.quests[i];

			// Tutorial quests are placed here whatever their visible, story or mini-quest flags.
			if (tutorialQuestNames.Contains(quest.name))
			{
				y_pos = offset + (pos + 0.5f) * itemSizeHeight;
				AddQuestToScroll(quest, y_pos, saved_quests);
				++pos;
			}
		}

		// === PHASE 4. ===

		// Story quests.
		for (var i = 0; i < DataCore.questCore.quests.Count; ++i)
		{
			var quest = DataCore.questCore.quests[i];

			if (quest.visible && quest.isStoryQuest && !quest.isMiniQuest && quest.timer <= 0
				&& !tutorialQuestNames.Contains(quest.name))
			{
				y_pos = offset + (pos + 0.5f) * itemSizeHeight;
				AddQuestToScroll(quest, y_pos, saved_quests);
				++pos;
			}
		}

		// Produces UFO quest.
		ufoQuestsButton.gameObject.SetActive(ufoQuestPresent);
		if (ufoQuestPresent)
		{
			y_pos = offset + (pos + 0.5f) * itemSizeHeight;
			ufoQuestsButton.gameObject.transform.localPosition = new Vector3(0, y_pos, 0);
			ufoQuestsButton.UpdateState();
			++pos;
		}

		// Produces LQ quest.
		labQuestsButton.gameObject.SetActive(labQuestPresent);
		if (labQuestPresent)
		{
			y_pos = offset + (pos + 0.5f) * itemSizeHeight;
			labQuestsButton.gameObject.transform.localPosition = new Vector3(0, y_pos, 0);
			labQuestsButton.UpdateState();
			++pos;
		}

		// === After clean-up. ===

		for (int i = 0; i < saved_quests.Count; i++)
			if (saved_quests[i])
				saved_quests[i].RemoveSelf();

		// Mini-quest info.
		questPanelIcon.transform.localPosition = new Vector3(0, offset + (pos + 0.5f) * itemSizeHeight, 0);
		// The icon always takes the slot above the last placed row, but it is shown only when
		// mini-quests exist.
		questPanelIcon.fadeInOut.alpha = (miniquestCounter > 0) ? 1 : 0;

		// === Scrolling. ===

		if (arrowsEnabled)
		{
			// Shows the last window of rows, counting each button and the mini-quest icon as one page.
			scroll.setToPage(itemsCount - pagesOnWindow);
			// The bottom of the window in world space is the scroll's y plus the offset.
			ShowArrows(scroll.y + offset);
			scroll.updateArrowsVisibility(scroll.currentPage);
		}
		else
		{
			topArrow.SetActive(false);
			bottomArrow.SetActive(false);
		}
		// Scrolling is active only when the rows overflow the window.
		scroll.Active = arrowsEnabled;
		currentPage = scroll.currentPage;

		SetItemsVisibility();

		// === Hint. ===
	
		hintService.Restart();

		// === About-window. ===
	
		if (GUIAllQuestInfo.instance != null)
			GUIAllQuestInfo.instance.UpdateData();
	}

	private void AddQuestToScroll(IQuest quest, float y, List<GUIQuestInfo> oldItems)
	{
		// Rows are matched by quest reference. Removing a reused row from oldItems is what keeps
		// Reload's cleanup from deleting it, while new rows are cloned beside the hidden template.
		var item = oldItems.Find(q => q.quest == quest);
		if (!item)
		{
			var questItem = Instantiate(clonedItem);
			questItem.name = "guiQuest_" + quest.name;
			questItem.transform.parent = clonedItem.transform.parent;
			item = questItem.GetComponent<GUIQuestInfo>();
			item.Init(quest);
		}
		else
			oldItems.Remove(item);

		items.Add(item);
		item.transform.localPosition = new Vector3(0, y, 0);
	}
	
	private void onScrolledTo(int page)
	{
		currentPage = page;
	}
	
	public void SetScrollActive(bool active)
	{
		// Can switch scrolling off, but never on when the rows fit in the window.
		scroll.Active = active && arrowsEnabled;
	}

	private void ShowArrows(float positionBottomY)
	{
		topArrow.gameObject.SetActive(true);
		bottomArrow.gameObject.SetActive(true);

		// The top arrow sits half an arrow above the window's top, pagesOnWindow rows above its
		// bottom; the bottom arrow sits half an arrow below the bottom.
		var posY = positionBottomY + pagesOnWindow * itemSizeHeight + arrowSizeHeight * .5f;
		topArrow.transform.position = new Vector3(transform.position.x, posY, topArrow.transform.position.z);

		posY = positionBottomY - arrowSizeHeight * .5f;
		bottomArrow.transform.position = new Vector3(transform.position.x, posY, topArrow.transform.position.z);
	}

	public static void HideArrows()
	{ 
		// Hides each row's own arrow object, not the scroll arrows; it needs the scene's GUIQuests
		// instance to exist.
		var guiQuests = SceneControl.Instance.mainUIController.guiQuestsScroll;
		foreach (GUIQuestInfo item in guiQuests.items)
			item.arrow.gameObject.SetActive(false);
	}

	/// <summary>
	/// With arrows, only pages currentPage through currentPage + pagesOnWindow - 1 fade in and
	/// accept input; the mini-quest icon slot follows the items and the UFO and lab buttons.
	/// </summary>
	private void SetItemsVisibility()
	{
		if (arrowsEnabled)
		{
			for (int i = 0; i < items.Count; i++)
			{
				// Row order in items matches placement order, so an item's index is also its page.
				if (i >= currentPage && i < currentPage + pagesOnWindow)
				{
					items[i].fadeInOut.alpha = 0;
					items[i].fadeInOut.fadeIn();
					items[i].interactionEnabled = true;
				}
				else
				{
					items[i].fadeInOut.fadeOut();
					items[i].interactionEnabled = false;
				}
			}
			if (miniquestCounter > 0)
			{
				// The icon comes after all rows and buttons. With 8 rows and both buttons, it
				// takes slot 10.
				int iconSlot = items.Count + (ufoQuestPresent ? 1 : 0) + (labQuestPresent ? 1 : 0);
				if (iconSlot >= currentPage && iconSlot < currentPage + pagesOnWindow)
				{
					questPanelIcon.fadeInOut.alpha = 0;
					questPanelIcon.fadeInOut.fadeIn();
				}
				else
				{
					questPanelIcon.fadeInOut.fadeOut();
				}
			}
		}
		else
		{
			SetAllItemsVisible();
		}
	}

	private void SetAllItemsVisible()
	{
		var quests = DataCore.questCore.quests;
		// Rows whose quest has left the quest list are skipped, so they don't fade back in during
		// a drag.
		foreach (var item in items.Where(qi => quests.Contains(qi.quest)))
		{
			item.fadeInOut.alpha = 0f;
			item.fadeInOut.fadeIn();
			item.interactionEnabled = true;
		}
		if (miniquestCounter > 0)
		{
			questPanelIcon.fadeInOut.alpha = 0;
			questPanelIcon.fadeInOut.fadeIn();
		}
	}

	public void ScrollToTop()
	{
		Reload();
		// After a fresh layout it asks for page itemsCount, the upper end where the mini-quest
		// icon sits, but only when that icon exists and scrolling is active.
		if(miniquestCounter > 0 && this.scroll.Active)
		{
			scroll.setToPage(itemsCount);
			this.scroll.updateArrowsVisibility(scroll.currentPage);
		}
	}

	public void ScrollToQuest(GUIQuestInfo item)
	{
		if(this.items.Contains(item) && this.scroll.Active)
		{
			if(this.items.IndexOf(item) >= this.currentPage && this.items.IndexOf(item) < this.currentPage + this.pagesOnWindow)
				return;

			// Puts the row roughly mid-window. At index 10 with 6 pages shown, page 7 becomes the
			// first visible page.
			this.scroll.setToPage(items.IndexOf(item) - scroll.PagesOnWindow / 2);
			this.scroll.updateArrowsVisibility(scroll.currentPage);
			this.currentPage = scroll.currentPage;

			this.SetItemsVisibility();
		}
	}

	/// <summary>
	/// Picks quests whose rows should play an attention animation and plays them one at a time on a
	/// timer. Quests queued through Enqueue come first; any eligible visible row serves as a
	/// fallback.
	/// </summary>
	class HintService
	{
		const float DEFAULT_INTERVAL = 5.0f;
		const float SEQUENCE_INTERVAL = 1.0f;

		GUIQuests owner;
		TimerCtrl delayCtrl;
		List<GUIQuestInfo> candidates = new List<GUIQuestInfo>();
		List<IQuest> queue = new List<IQuest>();
		int animGeneration;

		public HintService(GUIQuests owner)
		{
			this.owner = owner;
		}

		public void Enqueue(IQuest quest)
		{
			if (queue.IndexOf(quest) < 0)
			{
				queue.Add(quest);
				Restart();
			}
		}

		public void Stop()
		{
			if (delayCtrl != null)
			{
				delayCtrl.Stop();
				delayCtrl = null;
			}
			// Raising the generation makes any animation callback from before this call return
			// without effect.
			++animGeneration;
			candidates.Clear();
		}

		public void Restart()
		{
			Stop();
			UpdateDelayed();
		}

		public void Destroy()
		{
			Stop();
			queue.Clear();
		}

		void UpdateDelayed()
		{
			// Waits 1 second while work is pending and 5 seconds otherwise.
			delayCtrl = Timer.DelayControlled(owner, candidates.Count > 0 || queue.Count > 0 ? SEQUENCE_INTERVAL : DEFAULT_INTERVAL, Update);
		}

		void RemoveFromQueue(IQuest quest) =>
			queue.RemoveAll(q => quest.name == q.name);

		void RemoveOddFromQueue()
		{
			// Drops leading queue entries that have no row, stopping at the first one that has.
			while (queue.Count > 0 && Find(queue[0]) == null)
				queue.RemoveAt(0);
		}

		GUIQuestInfo Find(IQuest quest) =>
			owner.items.Find((i) => i.quest.name == quest.name);

		bool IsCandidate(IQuest quest)
		{
			if (Find(quest) != null)
			{
				// A quest is eligible only if it has a row and is new, complete, or has a task
				// that can advance without being in progress.
				return quest.state == QuestManager.eState.NEW
					|| quest.IsComplete()
					// Якщо ще не виконувався
					// Або виконано як мінімум одне завдання квесту
					|| quest.tasks.Any((t) => !t.special.IsInProgress() && t.special.CanAdvance());
			}

			return false;
		}

		void Update()
		{
			// While any window is open, hinting just waits and tries again.
			if (WindowsController.Instance.activeWindow != null)
			{
				UpdateDelayed();
				return;
			}

			// Clear past subquest, completed etc.
			while (candidates.Count > 0 && !IsCandidate(candidates[0].quest))
			{
				RemoveFromQueue(candidates[0].quest);
				candidates.RemoveAt(0);
			}

			if (candidates.Count > 0)
			{
				var qinfo = candidates[0];
				// The generation is captured so that a Stop or Restart during the animation voids
				// this callback. No timer runs while an animation plays; the callback schedules
				// the next step.
				var gen = animGeneration;
				qinfo.PlayAttentionAnimation(() =>
				{
					if (gen != animGeneration)
						return;
					RemoveFromQueue(qinfo.quest);
					RemoveOddFromQueue();
					candidates.Remove(qinfo);
					UpdateDelayed();
				});
			}
			else
			{
				// Refresh the queue.
				for (int i = 0; i < queue.Count;)
				{
					var quest = queue[i];
					if (IsCandidate(quest))
					{
						candidates.Add(Find(quest));
						++i;
					}
					else
					{
						queue.RemoveAt(i);
					}
				}

				// Can't find anything? Well, we can hint visible quests.
				if (candidates.Count == 0)
				{
					// Insert(0) reverses the row order among these fallback candidates. If any
					// candidate is found, Update recurses at once to play it; otherwise it waits
					// the default interval.
					foreach (var info in owner.items)
						if (IsCandidate(info.quest))
							candidates.Insert(0, info);
				}

				// Couldn't find anything again, wait anyway...
				if (candidates.Count > 0)
					Update();
				else
					UpdateDelayed();
			}
		}
	}
}
