/*
 * Runs the daily bonus window. SetData takes the list of bonus days and the day indices, builds
 * one card per day through staggered coroutines, sizes the scroll, tints the puzzle parts and
 * shows the chest for the current period. Buy marks a pending grant in DataVault and asks
 * DailyBonusLoader for the bonus; DailyChargeUser then pays the reward and plays the key and lock
 * animations. When the day's key fills the last lock, the chest opens, AnimateChestContent fans
 * its prizes out after a delay, and CollectBonus sends them away and swaps chests; otherwise the
 * window closes after a timed wait. closingProhibited is held from Buy until
 * FinishWindowAndGetBonus runs or the request fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using UnityEngine;

public class GUIWndDailyBonus : GUIWindow
{
	private float CONTENT_SECTOR_WIDE = 180.0f;
	private const float CONTENT_SECTOR_RADIUS = 0.8f;
	private const float TIME_TO_CLOSE_WINDOW = 1.5f;
	private const float TIME_TO_CLOSE_WINDOW_W_KEY = 3.5f;
	private const float TIME_TO_CLOSE_WINDOW_W_CHEST = 4.5f;

	/// <summary>
	/// Kept in DataVault under a fixed key rather than in a field, so a later SetData call still
	/// sees a flag that Buy set and nothing cleared.
	/// </summary>
	private bool DBGetActionInProgress
	{
		get { return DataVault.GetBoolean("DBGetActionInProgress", false); }
		set { DataVault.SetValue("DBGetActionInProgress", value); }
	}
	
	/// <summary>
	/// Day whose reward is pending; -1 when never set, which SetData treats as nothing to recover.
	/// </summary>
	private int DBGetActionDayIndex
	{
		get { return DataVault.GetInt32("DBGetActionDayIndex", -1); }
		set { DataVault.SetValue("DBGetActionDayIndex", value); }
	}

	public GameObject descriptionNotConstructed;
	public GameObject descriptionCompleted;
	public LocalizeTextField	descriptionCompletedItem3;

	public GameObject dayCardInstance;
	public GameObject dayCardSizeQualifier;

	public GameObject chestContentInstance;
	public GameObject[] keySlots;
	public GameObject[] chests;
	public GUIWndDBAnimationTool[] locksAnimations;
	
	public GUIWndDBAnimationTool[] keysAnimations;
	private Color puzzleEnabledColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Filled in Awake from the first puzzle part's starting colour, so inactive parts can be shown
	/// with that look.
	/// </summary>
	private Color puzzleDisabledColor;

	public tk2dBaseSprite[] puzzleParts;
	public Color[] periodColors;

	public Scroll scroll;
		
	public GameObject prizeItemInstance;
	public GameObject prizeItemPuzzleInstance;
	public GameObject prizeItemUpgradeLeafInstance;
	public List<Animation> chestOpenAnimations;
	public Animation animBtnCollect;
	public Animation dayPanelAnim;
	public Animation bannerAnim;
	public Animation puzzleHideShowAnim;

	public AnimationClip chestIn;
	public AnimationClip chestOut;
	
	public GameObject btnScrollLeft;
	public GameObject btnScrollRight;
	public GameObject turtlePlaceHolder;
		
	/// <summary>
	/// Sized once, on the first SetData, to the day count; later calls reuse the cards already
	/// there.
	/// </summary>
	private GUIDailyBonusCard[] days;
	private Price reward;
	private List<DailyBonusDay> dbData;
	private Vector3[] puzzlesInitialPositions;
	private int currentDayIndex;
	private int nextDayIndex;
	private int currentPeriodIndex;
	private bool needOpenPuzzlePart;
	private List<iAnimatedPrizeItem> prizeItems;
	private bool isBonusCompleted;
	private bool noActiveBonus;
	private Action labelsUpdateUnlocker;
	
	/// <summary>
	/// Hides the templates that are cloned later, and records the disabled puzzle colour before any
	/// part is tinted.
	/// </summary>
	protected override void Awake()
	{
		chestContentInstance.gameObject.SetActive(false);
		prizeItemInstance.SetActive(false);
		prizeItemPuzzleInstance.SetActive(false);
		puzzleDisabledColor = puzzleParts[0].color;
		base.Awake();
		foreach (var chest in chests) chest.SetActive(false);
		dayCardInstance.SetActive(false);
	}
		
	protected override void Start()
	{
		base.Start();
		// Hidden a tenth of a second after start; DailyChargeUser shows it again when a chest
		// opens.
		Timer.Delay(this, 0.1f, () => animBtnCollect.gameObject.SetActive(false));
	}

	public void SetData(List<DailyBonusDay> bonusData, bool isRubiesProductionConstructed, int current, int next, bool noActiveBonus = false)
	{
		currentDayIndex = current;
		nextDayIndex = next;
		dbData = bonusData;
		
		// Pays a grant that Buy left pending and DailyChargeUser never completed. The reward is
		// rubies when bonusRubies is positive, else bonusMoney coins; for example, rubies 0 and
		// money 200 gives 200 coins. The day index is not reset, so only the flag guards against a
		// second payment.
		if (DBGetActionInProgress && DBGetActionDayIndex >= 0)
		{
			var dbgPrice = new Price((dbData[DBGetActionDayIndex].bonusRubies > 0) ? MoneyType.RUBIES : MoneyType.COINS, dbData[DBGetActionDayIndex].bonusRubies > 0 ? dbData[DBGetActionDayIndex].bonusRubies : dbData[DBGetActionDayIndex].bonusMoney);
			dbgPrice.GiveMoneyToPlayer();	
			
			DBGetActionInProgress = false;
			
			Analytics.BonusDaily(currentDayIndex, DailyBonusLoader.isRubyFarmConstructed);
		}
		
		this.noActiveBonus = noActiveBonus;

		isBonusCompleted = isRubiesProductionConstructed;
		currentPeriodIndex = 0;
		var firstMeridianDayIndex = 0;
		var cardSize = dayCardSizeQualifier.GetComponent<Renderer>().bounds.size.x * 1.05f;
		if (days == null)
			days = new GUIDailyBonusCard[dbData.Count];
		for (int i = 0; i < dbData.Count; ++i)
		{
			if (dbData[i].selected)
			{
				reward = new Price((dbData[i].bonusRubies > 0) ? MoneyType.RUBIES : MoneyType.COINS, dbData[i].bonusRubies > 0 ? dbData[i].bonusRubies : dbData[i].bonusMoney);
				// With no active bonus, the period comes from the day after the selected one.
				// Example: with 10 days, day 9 selected and noActiveBonus set, 9 + 1 == 10, so the
				// selected day's own boxLocks is used; in other cases it is the looked-up day's
				// boxLocks minus one.
				if( i + (this.noActiveBonus ? 1 : 0) == dbData.Count ) 
				{
					currentPeriodIndex = (dbData[i].boxLocks);
				}
				else
				{
					currentPeriodIndex = (dbData[i + (this.noActiveBonus ? 1 : 0)].boxLocks - 1);
				}

				// Today's key fills the chest. Example: boxLocks 3, userKeysCount 2 and bonusKey 1
				// set needOpenPuzzlePart, which makes DailyChargeUser run the chest sequence.
				if (dbData[i].boxLocks == dbData[i].userKeysCount + dbData[i].bonusKey)
				{
					needOpenPuzzlePart = true;
				}
			}
			
			// Keeps the last index after 1 where boxLocks differs from the day before; it becomes
			// the scroll target when the next day lies past the end.
			if (i > 1 && dbData[i].boxLocks != dbData[i - 1].boxLocks)
				firstMeridianDayIndex = i;
			
			StartCoroutine(AddCardRoutine(i, cardSize));//Уменьшаем нагрузку, пусть отложенно создаются
		}
		dayCardInstance.SetActive(false);
		
		// pageSize is one card width in scroll units. Example: 30 days with 4 whole cards visible
		// gives 30 + 4 - 1 = 33 pages.
		scroll.pageSize = cardSize/SceneControl.texelSize;
		scroll.pagesCount = dbData.Count + Mathf.FloorToInt(scroll.width/scroll.pageSize) - 1;
		scroll.Commit();
		var scrollToIndex = currentDayIndex + (noActiveBonus ? 1 : 0);
		if (noActiveBonus && scrollToIndex >= dbData.Count) scrollToIndex = firstMeridianDayIndex;
		// Lands one page before the target so the card before it stays in view; page 0 is used as
		// it is.
		scroll.setToPage(scrollToIndex > 0 ? scrollToIndex - 1 : scrollToIndex);
		
		// The last puzzle part is left out of this loop and handled below. Example:
		// currentPeriodIndex 2 lights parts 0 and 1 and leaves the rest at the disabled colour.
		for (int i = 0; i < puzzleParts.Length - 1; ++i)
		{
			if (currentPeriodIndex < 0 || isRubiesProductionConstructed)
			{
				puzzleParts[i].gameObject.SetActive(false);
			}
			else
			{
				puzzleParts[i].color = (i < currentPeriodIndex || isBonusCompleted) ? puzzleEnabledColor : puzzleDisabledColor;
			}
		}

		if (isRubiesProductionConstructed)
		{
			MakeTurtleImage();
			puzzleParts[puzzleParts.Length-1].gameObject.SetActive(false);
		}

		// Shows the chest of the next day's period when there is no active bonus.
		SetDay(noActiveBonus ? nextDayIndex : currentDayIndex);
		
		descriptionCompleted.SetActive(isBonusCompleted);
		descriptionNotConstructed.SetActive(!isBonusCompleted);
		if (isBonusCompleted) 
		{
			// Chooses the third description line by comparing the building's next-level time with
			// its current total time; when no such building is found, the text is left unchanged.
			var quest_house = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>( x => x.Name == "quest_house4" );
			if( quest_house != null )
				descriptionCompletedItem3.updateText(quest_house.totalTimeNextLevel < quest_house.TotalTime ? "dailybonus_description3" : "dailybonus_description3_1");
		}
		DailyBonusLoader.DailyBonusShown = true;
		scroll.onScrollToPage += HandleonScrollToPage;
	}

	protected void MakeTurtleImage()
	{
		AqBuilding building = AqBuildingsManager.Instance.SpawnBuilding("quest_house22");
        UnityExtension.SetLayerRecursively(building.RootGameObject, LayerMask.NameToLayer("GUI"));
        building.RootGameObject.transform.parent = turtlePlaceHolder.transform;
        building.RootComponent.SetTransformsFor(BuildingUsingTargetEnum.GuiBuildBuyPresent);
		building.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, 9);
	}
	
	/// <summary>
	/// Example with 4 whole cards visible and target day 7: page 2 shows the left button, and since
	/// 2 + 4 &lt;= 7, the right button shows too, because day 7 is still off screen to the right.
	/// </summary>
	private void HandleonScrollToPage(int page)
	{
		var nextDayIndexForScroll = currentDayIndex + (noActiveBonus ? 1 : 0);
		btnScrollLeft.SetActive( page > nextDayIndexForScroll );
		btnScrollRight.SetActive( page + Mathf.FloorToInt(scroll.width/scroll.pageSize) <= nextDayIndexForScroll );
	}
	
	private void ScrollToCurrentDay()
	{
		scroll.ScrollToPage((currentDayIndex) + (noActiveBonus ? 1 : 0));
	}
	
	/// <summary>
	/// Waits one frame and then |index - currentDayIndex| / 40 seconds, so cards near the current
	/// day appear first; index 20 with current day 0 waits 0.5 s. A card already at that index is
	/// reused instead of cloned.
	/// </summary>
	private IEnumerator AddCardRoutine( int index, float cardSize)
	{
		yield return new WaitForEndOfFrame();
		var additionalLoadingTime = Mathf.Abs(index - currentDayIndex)/40f;
		yield return new WaitForSeconds(additionalLoadingTime);
		GameObject go;
		if (days.Length > index && days[index] != null)
		{
			go = days[index].gameObject;
		}
		else
		{
			go = Instantiate(dayCardInstance);
		}
		
		go.SetActive(true);
		go.transform.parent = dayCardInstance.transform.parent;
		days[index] = go.GetComponent<GUIDailyBonusCard>();
		// Cards are laid out left to right from the template position, one cardSize apart.
		days[index].transform.localPosition = new Vector3(dayCardInstance.transform.localPosition.x + cardSize*index,
		                                                  dayCardInstance.transform.localPosition.y,
		                                                  dayCardInstance.transform.localPosition.z);

		// Period colours cycle by boxLocks: with 3 colours, boxLocks 4 picks colour 0.
		days[index].SetData(dbData[index], periodColors[(dbData[index].boxLocks - 1) % periodColors.Length], currentDayIndex, nextDayIndex, noActiveBonus);
	}
	
	private void SetDay(int n)
	{
		// Clamps to the last day; with an empty list, n becomes -1 and every chest is hidden.
		if (n + 1 >= dbData.Count)
			n = dbData.Count - 1;
		int userKeysCount = 0;
		// Counts keys already earned in the same period. Example: days 0 to 2 share boxLocks 2
		// with one key each, so n = 3 in that period gives 3, and the first three lock objects are
		// hidden.
		for (int i = 0; i < n; ++i)
		{
			if (dbData[i].boxLocks == dbData[n].boxLocks)
				userKeysCount += dbData[i].bonusKey;
		}
		for (int i = 0; i < chests.Length; ++i)
			if (n >= 0 && i == dbData[n].boxLocks - 1)
			{
				chests[i].gameObject.SetActive(true);
				locksAnimations[i].HideObjectsBefore(userKeysCount);
			}
			else
				chests[i].gameObject.SetActive(false);
	}
	
	private void Buy()
	{
		// Held until FinishWindowAndGetBonus or the failure branch clears it.
		closingProhibited = true;
		// The card coroutines may not have created today's card yet; in that case the window
		// closes with a loading error instead of going on.
		if (days.Length <= currentDayIndex || days[currentDayIndex] == null)
		{
			closingProhibited = false;
			CloseSelf();
			GUIErrorPopup.ShowLoadingError();
			return;
		}

		days[currentDayIndex].GetBonus();
		var callback = cbunch.Add(() => DailyChargeUser(), () => {
			closingProhibited = false;
			DBGetActionInProgress = false;
			CloseSelf();
		});
		// Set before the request, so SetData can pay the reward later if this grant is never
		// completed.
		DBGetActionInProgress = true;
		DBGetActionDayIndex = currentDayIndex;

		// The loader's two outcomes are forwarded to the callback built above from DailyChargeUser
		// and from the reset-and-close action.
		DailyBonusLoader.GetBonus(() => callback.Succeed(), () => callback.Fail());
	}

	private void DailyChargeUser()
	{
		// Clearing the flag right after paying keeps SetData from paying this grant again.
		if (DBGetActionInProgress)
		{
			reward.GiveMoneyToPlayer();
			DBGetActionInProgress = false;
		}

		days[currentDayIndex].ConfirmBonus();
		
		if (dbData[currentDayIndex].bonusKey > 0)
		{
			AudioManager.PlaySound(AudioManager.SoundID.DB_KEY_APPEAR, 1.0f);
			var currentKey = days[currentDayIndex].iconKeys[dbData[currentDayIndex].boxLocks - 1].gameObject;
			// xDelta is the card's horizontal offset from the template, corrected by the scroll
			// position. The key moves in local space to x = -xDelta, y = 0 over 2 s, and the
			// unlock sound plays at 1.8 s, just before it arrives.
			var xDelta = days[currentDayIndex].transform.position.x - dayCardInstance.transform.position.x + scroll.movedObject.transform.position.x;
			iTween.MoveTo(currentKey, iTween.Hash("position", currentKey.transform.localPosition * 0f + new Vector3(-xDelta, 0, 0), "time", 2.0f, "islocal", true));
			Timer.Delay(1.8f, () =>  AudioManager.PlaySound(AudioManager.SoundID.DB_OPEN_LOCK, 1.0f) );
			days[currentDayIndex].iconKeys[dbData[currentDayIndex].boxLocks - 1].GetComponent<Animation>().Play();
			

			// Locks before index userKeysCount are snapped to their end state, and the lock at
			// that index is animated.
			locksAnimations[currentPeriodIndex].SetAnimsToEndBefore(dbData[currentDayIndex].userKeysCount);
			locksAnimations[currentPeriodIndex].PlayItem(dbData[currentDayIndex].userKeysCount);
		}

		if (needOpenPuzzlePart)
		{
			// The start positions are recorded so AnimateChestContent can send the blueprint prize
			// to the current period's part.
			puzzlesInitialPositions = new Vector3[puzzleParts.Length];
			for (int i = 0; i < puzzleParts.Length; ++i)
				puzzlesInitialPositions[i] = puzzleParts[i].transform.position;

			dayPanelAnim.Play();
			ShowHideDayPanel(false);
				
			bannerAnim.Play();
			puzzleHideShowAnim.Play();

			chestOpenAnimations[currentPeriodIndex].Play();
			// Called by name after 4.5 s, so renaming AnimateChestContent means changing this
			// string too.
			Invoke("AnimateChestContent", TIME_TO_CLOSE_WINDOW_W_CHEST);
			
			animBtnCollect.gameObject.SetActive(true);
			animBtnCollect.Play();
		}
		else
		{
			// With no chest opening, the window closes after 3.5 s when a key was earned, else
			// after 1.5 s.
			StartCoroutine(FinishWindowAndGetBonus(dbData[currentDayIndex].bonusKey > 0 ? TIME_TO_CLOSE_WINDOW_W_KEY : TIME_TO_CLOSE_WINDOW));
		}
	}

	private void ShowHideDayPanel(bool show)
	{
		float delayBetweenOperations = 0f;
		for (var i = 0; i < days.Length; ++i)
		{
			GUIDailyBonusCard card = days[i];
			if (card == null) {
				Log.Error("[GUIWndDailyBonus]:ShowHideDayPanel({0}) day card is null: {1}", show, i);
				continue;
			}
			
			// Cards up to the current page change at once, and each later card adds 0.1 s; with
			// current page 2, card 3 waits 0.1 s and card 5 waits 0.3 s.
			if (i > scroll.currentPage)
				delayBetweenOperations += 0.1f;
			if (show)
				card.ShowDay(delayBetweenOperations);
			else
				card.HideDay(delayBetweenOperations);
		}
	}

	private void AnimateChestContent()
	{
		List<DailyBonusChestContentItem> content = dbData[currentDayIndex].chestContent;
		// Prizes fan over 180 degrees at radius 0.8. Example: 5 items are 45 degrees apart, at
		// -90, -45, 0, 45 and 90, so item 0 lands 0.8 to the right, item 2 straight above and item
		// 4 0.8 to the left; a single item goes straight up.
		var angleDelta = content.Count > 1 ? CONTENT_SECTOR_WIDE/(content.Count - 1) : CONTENT_SECTOR_WIDE;
		prizeItems = new List<iAnimatedPrizeItem>();

		// Samples the template's child animation at its last frame and then rewinds it, to measure
		// how far the animation shifts an item; that offset is subtracted from each destination.
		var s = prizeItemInstance.transform.GetChild(0).gameObject;
		var deltaPosition = s.transform.position;
		var c = s.GetComponent<Animation>().clip;
		 
		s.GetComponent<Animation>()[c.name].time = c.length;
		s.GetComponent<Animation>().Play();
		s.GetComponent<Animation>().Sample();
		 
		var pos1 = s.transform.position;
		s.GetComponent<Animation>().Stop();
		s.GetComponent<Animation>()[c.name].time = 0;
		s.GetComponent<Animation>().Sample();
		var sizeChange = pos1 - deltaPosition;

		// Label updates stay locked until CollectBonus fires this unlocker.
		labelsUpdateUnlocker = Render.Instance.LockLabelsUpdate();
		for( int i = 0; i < content.Count; ++i )
		{
			GameObject go;
			if (content[i].type == "blue_print")
				go = Instantiate(prizeItemPuzzleInstance);
			else if (content[i].type == "level_up")
				go = Instantiate(prizeItemUpgradeLeafInstance);
			else
				go = Instantiate(prizeItemInstance);
			go.transform.parent = prizeItemInstance.transform.parent;
			go.transform.position = prizeItemInstance.transform.position;
			go.SetActive(true);
			iAnimatedPrizeItem item = go.GetComponent(typeof(iAnimatedPrizeItem)) as iAnimatedPrizeItem;
			prizeItems.Add(item);

			if (content[i].type == "blue_print")
				item.SetDataForPuzzlePart(currentPeriodIndex, puzzlesInitialPositions[currentPeriodIndex]);
			else
				item.SetData(content[i]);
			
			var currentItemAngle = content.Count > 1 ? ((i*angleDelta - CONTENT_SECTOR_WIDE/2)*Mathf.PI)/180.0f : 0;
			var destPosition = new Vector3(go.transform.position.x - CONTENT_SECTOR_RADIUS*Mathf.Sin(currentItemAngle),
			                               go.transform.position.y + CONTENT_SECTOR_RADIUS*Mathf.Cos(currentItemAngle),
			                               go.transform.position.z);
			
			var sp = go.transform.GetChild(0).gameObject;
			
			// Item i waits 5.0 - (3.5 + 0.2 i) = 1.5 - 0.2 i seconds before it moves, e.g. 1.5 s
			// for item 0 and 0.9 s for item 3, and its child animation starts 3.5 + 0.2 i seconds
			// into the clip.
			var timeOffsetForFlyingOut = TIME_TO_CLOSE_WINDOW_W_KEY + i*0.2f;

			iTween.MoveTo(go, iTween.Hash("position", destPosition - sizeChange, "time", TIME_TO_CLOSE_WINDOW, "islocal", false, "delay", 5.0f - timeOffsetForFlyingOut));

			go.GetComponentInChildren<ComixFlashing>().phase = i*0.1f;
			sp.GetComponent<Animation>()[sp.GetComponent<Animation>().clip.name].time = timeOffsetForFlyingOut;
			sp.GetComponent<Animation>().Play();
		}
		prizeItemInstance.SetActive(false);
		prizeItemPuzzleInstance.SetActive(false);
		Analytics.BonusDaily(currentDayIndex, DailyBonusLoader.isRubyFarmConstructed);
	}

	/// <summary>
	/// Needs AnimateChestContent to have run first, because prizeItems and labelsUpdateUnlocker are
	/// set there.
	/// </summary>
	private void CollectBonus()
	{
		ReverseAnimationPlay(animBtnCollect);
		ReverseAnimationPlay(dayPanelAnim);
		ReverseAnimationPlay(bannerAnim);
		ReverseAnimationPlay(puzzleHideShowAnim);

		ShowHideDayPanel(true);

		foreach (var puzzlePart in puzzleParts)
			puzzlePart.gameObject.SetActive(!isBonusCompleted);

		float delayBetweenOperations = 0f;
		// Items leave 0.3 s apart, each with its disappear sound.
		foreach (iAnimatedPrizeItem item in prizeItems)
		{
			item.AnimateOut(delayBetweenOperations);
			Timer.Delay(delayBetweenOperations, () => AudioManager.PlaySound(AudioManager.SoundID.DB_OBJECT_DISAPPEAR, 1.0f));
			delayBetweenOperations += 0.3f;
		}
		
		chests[currentPeriodIndex].GetComponent<Animation>().Play(chestOut.name);

		// The next period's chest slides in unless the current chest is the last one.
		if (currentPeriodIndex < chests.Length - 1)
		{
			chests[currentPeriodIndex + 1].SetActive(true);
			chests[currentPeriodIndex + 1].GetComponent<Animation>().Play(chestIn.name);
		}
		
		StartCoroutine(FinishWindowAndGetBonus(TIME_TO_CLOSE_WINDOW_W_CHEST));//Закрываем окно
		labelsUpdateUnlocker.Fire();// Возобновляем обновление ярлыков.
	}



	private IEnumerator FinishWindowAndGetBonus(float timeToClose)
	{
		yield return new WaitForSeconds(timeToClose);
		closingProhibited = false;
		// The ruby farm is shown on the map only when a chest was opened.
		if (needOpenPuzzlePart)
			DailyBonusLoader.ShowRubyFarmOnMap();
		Analytics.BonusDaily(currentDayIndex, DailyBonusLoader.isRubyFarmConstructed);
		CloseSelf();
	}

	public void ReverseAnimationPlay(Animation anim)
	{
		// Starts the clip at its end with speed -1 so it plays backwards; the speed stays -1
		// afterwards.
		anim[anim.clip.name].time = anim[anim.clip.name].length;
		anim[anim.clip.name].speed = -1;
		anim.Play();
	}
	
	/// <summary>
	/// Maps a coin amount to a sprite index from 0 to 5 by the thresholds 100, 400, 500, 750 and
	/// 1000; for example, 450 gives 2, and anything below 100, negatives included, gives 0.
	/// </summary>
	public static int GetCoinsSpriteIndex(int coins)
	{
		int result = 0;
		if (coins >= 1000)
			result = 5;
		else if(coins >= 750)
			result = 4;
		else if (coins >= 500)
			result = 3;
		else if (coins >= 400)
			result = 2;
		else if (coins >= 100)
			result = 1;
		return result;
	}

	public override void Close()
	{
		base.Close();

		// After the base close, stops the loader's request and updates the bonus icon state.
		DailyBonusLoader.StopRequest();
		GUIDailyBonusIcon.UpdateIconState(true);
	}
}
