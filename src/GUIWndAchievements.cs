/*
 * Builds the scrolling technology list. Start keeps the technologies that pass the holiday filter,
 * sorts them from highest level down, and sizes the scroll at one page per card. It then adds a
 * placeholder card one step before the first card and creates the real cards. Cards whose level is
 * far from the preferred level are added later by coroutine, so nearby ones appear first. The list
 * finally scrolls near the technology closest to the player's level. SetData can change the
 * preferred level and then scroll to a named technology and point the arrow at it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GUIWndAchievements : GUIWindow
{
	public GameObject card;
	public GameObject cardSizeQualifier;
	public Scroll scroll;
	public GameObject scrollCam;
	public GameObject arrow;
	List<GUIWndAchievementsItem> cards;
	List<Technology> technologies;
	public bool busy = false;
	float stepY;
	int prefferedTechLevel;

	protected override void Awake()
	{
		base.Awake();
		this.prefferedTechLevel = dataCore.level;
	}

	protected override void Start()
	{
		base.Start();

		// hide the prefab card GO
		this.card.SetActive(false);

		int highlightedTech = 0;

		this.cards = new List<GUIWndAchievementsItem>();
		this.technologies = DataCore.Instance.technologies.Values.ToList();
		// Drops technologies whose product's holiday name fails HolidayEvent.FilterByName.
		this.technologies.RemoveAll(tec => !HolidayEvent.FilterByName(DataCore.Instance.GetTechnologyProductData(tec.data.name).HolidayName));
		// CompareByLevel returns y minus x, so higher levels come first.
		this.technologies.Sort(GUIWndAchievements.CompareByLevel);
		int tecCount = this.technologies.Count;

		this.scroll.height = this.scroll.maskedCamera.objectFit.GetComponent<Renderer>().bounds.size.y / SceneControl.texelSize;

		this.stepY = this.cardSizeQualifier.GetComponent<Renderer>().bounds.size.y * 1.1f;
		float tecHeight = this.stepY * tecCount;
		this.scroll.pagesCount = tecCount;
		// This works out to one card step in scroll units. With no technologies it divides zero by
		// zero.
		this.scroll.pageSize = tecHeight/ SceneControl.texelSize / (float)tecCount;

        if(Utilities.isDevicePhone())
            this.scroll.height -= this.scroll.pageSize ;

		this.scroll.Commit();
		this.scroll.setToPage(0 );

		// A null technology makes the card render as the "soon" placeholder, placed one step
		// before index 0.
		this.AddCardImmediate(-1f * this.stepY, null);

        for (int i = 0; i < this.technologies.Count; ++i) {
            float posY = i * this.stepY;
            Technology tec = this.technologies[i];

			float wait = GetWaitTime(tec, prefferedTechLevel);
			if (wait > 0f) {
				StartCoroutine(this.AddCardDeferred(posY, tec, wait));
			}
			else {
				this.AddCardImmediate(posY, tec);
			}

            // Keeps the index whose level is nearest the player's level. The strict comparison
            // keeps the earlier, higher-level entry on ties.
            if (Math.Abs(tec.data.level - DataCore.Instance.level) <  Math.Abs( this.technologies[highlightedTech].data.level - DataCore.Instance.level))
            {
                highlightedTech = i;
            }
        }
        this.card.SetActive(false);
        this.scroll.Commit();
		this.arrow.SetActive(false);

		// This centers the highlighted card. For example, a height of 5 pages gives floor(2.5) =
		// 2, so highlightedTech 6 scrolls to page 6 - 2 + 1 = 5.
		this.scroll.setToPage(highlightedTech - Mathf.FloorToInt(this.scroll.height / this.scroll.pageSize / 2) + 1);
		this.scroll.updateArrowsVisibility();
		this.scroll.enableArrows = false;

		this.OnMouseWheel += this.OnWndMouseWheel;
	}

	void OnWndMouseWheel(float delta){
        this.scroll.EmulateDragScrollDelta(delta > 0 ? 1 : -1);
    }

	static float GetWaitTime(Technology tec, int level)
	{
		// When both levels are 8 or lower, or they differ by 3 or less, the card is added at once.
		// Otherwise the wait is 0.5 + (diff - 3) / 10 seconds, so a difference of 8 waits 1.0
		// second.
		if (level <= 8 && tec.data.level <= 8) {
			return 0f;
		}

		int lvlDiff = Mathf.Abs(tec.data.level - level);
		
		if (lvlDiff <= 3) {
			return 0f;
		}

		// more waiting the further we get from required level
		return 0.5f + (lvlDiff - 3) / 10f;
	}

	IEnumerator AddCardDeferred(float posY, Technology tec, float wait)
	{
		yield return new WaitForSeconds(wait);
		this.AddCardImmediate(posY, tec);
	}

	void AddCardImmediate(float posY, Technology tec)
	{
		GameObject instance = GameObject.Instantiate(this.card);
        instance.SetActive(true);
		instance.transform.parent = this.card.transform.parent;
		instance.transform.localPosition = new Vector3(0f, posY, 0f);
		GUIWndAchievementsItem component = instance.GetComponent<GUIWndAchievementsItem>();
		component.SetData(tec, this);
		this.cards.Add(component);
	}

	public void SetData(string showTech)
	{
		// Only a known name changes the preferred level. Start reads this value, so it shapes card
		// deferral only if SetData runs before Start.
		if (showTech != null && this.dataCore.technologyData.ContainsKey(showTech)) {
			TechnologyData techData = this.dataCore.technologyData[showTech];
			this.prefferedTechLevel = techData.level;
		}
		StartCoroutine(SkipFrameAndSetData(showTech));
	}

	IEnumerator SkipFrameAndSetData(string showTech)
	{
		// The masked camera stops rendering until the end of the current frame, then the scroll
		// jumps to the technology.
		this.scroll.maskedCamera.enabled = false;
		yield return new WaitForEndOfFrame();
		this.scroll.maskedCamera.enabled = true;

		this.ScrollToTech(showTech);
	}

	public static int CompareByLevel(Technology x, Technology y)
	{
		return y.data.level - x.data.level;
	}

	public override void WindowIsInactive()
	{
		base.WindowIsInactive();
		// Set while another window is on top, and cleared when this window becomes active again.
		this.busy = true;
	}

	public override void WindowIsActive()
	{
		base.WindowIsActive();
		this.busy = false;
	}

	void ScrollToTech(string tec)
	{
		// An unknown or null name gives index -1. The arrow then lands at -stepY, the position of
		// the placeholder card.
		var tecIndex = this.technologies.FindIndex(t => t.data.name == tec);

		this.scroll.setToPage(tecIndex - Mathf.FloorToInt(this.scroll.height / this.scroll.pageSize / 2));
		this.arrow.SetActive(DataCore.tutorialFinished);
		this.arrow.transform.localPosition = new Vector3(this.arrow.transform.localPosition.x, this.stepY * tecIndex, -0.15f);
	}

	static public void ShowTechnologieWindow (string tec = null)
	{
		WindowsController.EnqueueWindow(Prefabs.WndAchievements, tec, false, null, null);
	}
}
