/*
 * Shows a daily dolphin action: the current weekday point, whether today's prize can be taken or a
 * countdown still runs, and what the daily or weekly prize holds. SetData stores the ActionDolphin
 * and switches many prebuilt groups on or off. Update refreshes the countdown and calls SetData
 * again whenever readiness changes. Get sets updateInfoDisabled, which freezes both methods, then
 * requests the prize. On success it shades the layout, flies item icons out as pickups and closes
 * after two seconds; on failure it closes at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Res = Prefabs;

public class GUIWndDolphinActionState : GUIWindow
{
	public GameObject dolphinChar;

	public tk2dTextMesh lblDaysLeft;

	public GameObject titleToday;

	public GameObject titleTomorrow;

	public GameObject friendHelpIcon;

	public tk2dBaseSprite productionProtectIcon;

	public GameObject bonusesContainer;

	public GameObject coinsIcon;

	public GameObject coinsIconWeekly;

	public GUIProgressBar waitProgress;

	public tk2dTextMesh lblWaitProgress;

	public GameObject contWeekly;

	public GameObject contWaiting;

	public GameObject btnGet;

	public GameObject[] weeklyGroups;

	public GameObject daily1;

	public GameObject daily2;

	public GameObject preWeeklyCoinsAndRubies;

	public GameObject preWeeklyRubies;

	public GameObject weeklyCoinsAndRubies;

	public GameObject weeklyRubies;

	public GameObject[] dildoPoints;

	public GameObject btnGetFinished;

	public GameObject btnGetLoading;

	public tk2dSprite[] iconsForShading;

	public GameObject[] objectsToHide;

	public GameObject[] shinesArray;

	public tk2dTextMesh[] lblCoinsArray;

	public tk2dTextMesh[] lblRubiesArray;

	public tk2dTextMesh[] lblItemsCountArray;

	/// <summary>
	/// Set in SetData and read by Update without a null check, so SetData has to run before the
	/// first Update.
	/// </summary>
	private ActionDolphin mAction;

	private bool prizeReady;

	private Animation currentDildoAnimation;

	private bool updateInfoDisabled;

	public void SetData(ActionDolphin action)
	{
		mAction = action;
		// The action is stored even while Get has frozen the window, but no visuals change.
		if (updateInfoDisabled)
		{
			return;
		}
		SetDildoState(action.day);
		// Zero or negative time left means the prize can be taken now.
		prizeReady = action.timeLeft <= 0f;
		Utilities.setText(lblDaysLeft, action.daysLeft);
		titleToday.SetActive(prizeReady);
		titleTomorrow.SetActive(!prizeReady);
		btnGet.SetActive(prizeReady);
		contWaiting.SetActive(!prizeReady);
		// One helping friend is not enough; the bonus row needs more than one, or positive
		// protection.
		bonusesContainer.SetActive(mAction.productionProtect > 0 || mAction.friendsHelp > 1);
		productionProtectIcon.gameObject.SetActive(action.productionProtectPresent);
		if (action.productionProtectPresent)
		{
			tk2dBaseSprite childSprite = null;
			if (productionProtectIcon.transform.childCount > 0)
			{
				childSprite = productionProtectIcon.transform.GetChild(0).GetComponent<tk2dBaseSprite>();
				// With no protection left, the icon and its first child are greyed and drawn at
				// half alpha.
				childSprite.blackAndWhite = mAction.productionProtect <= 0;
				new SpriteFadeInOut.AlphaSetter(childSprite.gameObject).SetAlpha(mAction.productionProtect > 0 ? 1f : 0.5f);
			}
			productionProtectIcon.blackAndWhite = mAction.productionProtect <= 0;
			new SpriteFadeInOut.AlphaSetter(productionProtectIcon.gameObject).SetAlpha(mAction.productionProtect > 0 ? 1f : 0.5f);
		}
		friendHelpIcon.SetActive((mAction.friendsHelp > 1));
		// An action without prize items counts as daily; with items it is weekly, and the weekly
		// group picked by actionTypeIndex appears only once the prize is ready.
		bool isDailyPrize = action.prizeItems.Count <= 0;
		// The loop expects weeklyGroups to hold at least three entries.
		for (int i = 0; i < 3; i++)
		{
			weeklyGroups[i].SetActive(i == action.actionTypeIndex && !isDailyPrize && prizeReady);
		}
		// daily1 is for a daily prize without coins, daily2 for one with coins.
		daily1.SetActive(action.prizeCoins <= 0 && isDailyPrize);
		daily2.SetActive(action.prizeCoins > 0 && isDailyPrize);
		if (!isDailyPrize && prizeReady)
		{
			int num = 0;
			// Items are filled in child order, e.g. 2 prize items and 4 GUICollectionItem
			// children: the first two get item names with count 1, the last two are hidden.
			GUICollectionItem[] componentsInChildren = GetComponentsInChildren<GUICollectionItem>();
			foreach (GUICollectionItem gUICollectionItem in componentsInChildren)
			{
				if (num < action.prizeItems.Count)
				{
					gUICollectionItem.SetItem(action.prizeItems[num].name, 1);
				}
				else
				{
					gUICollectionItem.gameObject.SetActive(false);
				}
				num++;
			}
		}
		weeklyCoinsAndRubies.SetActive(!isDailyPrize && prizeReady && mAction.prizeCoins > 0);
		weeklyRubies.SetActive(!isDailyPrize && prizeReady && mAction.prizeCoins <= 0);
		preWeeklyRubies.SetActive(!isDailyPrize && !prizeReady && mAction.prizeCoins <= 0);
		preWeeklyCoinsAndRubies.SetActive(!isDailyPrize && !prizeReady && mAction.prizeCoins > 0);
		SetReourcesCount();
		dolphinChar.SetActive(prizeReady);
		btnGetFinished.SetActive(false);
		btnGetLoading.SetActive(false);
		foreach (GameObject shine in shinesArray)
		{
			// A shine shows only if its parent is active in the hierarchy, so this step must
			// follow the group toggles above.
			shine.SetActive(prizeReady && shine.transform.parent.gameObject.activeInHierarchy);
		}
	}

	private void Update()
	{
		if (updateInfoDisabled)
		{
			return;
		}
		if (mAction.timeLeft > 0f)
		{
			Utilities.setText(lblWaitProgress, Utilities.timeFromInt(Mathf.RoundToInt(mAction.timeLeft), Utilities.TimeFormat.HH_MM_SS));
			// E.g. 3600 s left of 86400 gives a bar of about 0.958.
			waitProgress.setValue(1f - mAction.timeLeft / mAction.timeTotal);
		}
		// prizeReady is changed first, but SetData recomputes it from timeLeft; the call mainly
		// re-toggles every group for the new state.
		if (!prizeReady && mAction.timeLeft < 0f)
		{
			prizeReady = true;
			SetData(mAction);
		}
		if (prizeReady && mAction.timeLeft > 0f)
		{
			prizeReady = false;
			SetData(mAction);
		}
	}

	private void SetDildoState(int day)
	{
		// Maps the day to a point index: day 1 gives 0, day 7 gives 6, day 0 gives 6; dildoPoints
		// needs an entry at that index.
		int num = (day + 6) % 7;
		for (int i = 0; i < dildoPoints.Length; i++)
		{
			dildoPoints[i].SetActive(i == num);
		}
		currentDildoAnimation = dildoPoints[num].GetComponent<Animation>();
	}

	private void Get()
	{
		// Freezing keeps Update and SetData from redrawing while the request and animation run.
		updateInfoDisabled = true;
		if (currentDildoAnimation != null)
		{
			currentDildoAnimation.Play();
		}
		btnGet.SetActive(false);
		btnGetLoading.SetActive(true);
		mAction.GetPrize(delegate
		{
			btnGetLoading.SetActive(false);
			btnGetFinished.SetActive(true);
			foreach (tk2dSprite icon in iconsForShading)
			{
				// Shaded icons become half-transparent black.
				icon.color = new Color(0f, 0f, 0f, 0.5f);
			}
			foreach (GameObject hidden in objectsToHide)
			{
				hidden.SetActive(false);
			}
			// The close is scheduled first; tool pickups start at once, and only for prizes with
			// items.
			Timer.Delay(2f, CloseSelf);
			if (mAction.prizeItems.Count > 0)
			{
				GetToolsAnimation();
			}
		}, delegate
		{
			CloseSelf();
		});
	}

	private void SetReourcesCount()
	{
		Extension.ForEach(lblCoinsArray, delegate(tk2dTextMesh lbl)
		{
			// Every label copy in each array gets the same value.
			lbl.text = mAction.prizeCoins.ToString();
		});
		Extension.ForEach(lblRubiesArray, delegate(tk2dTextMesh x)
		{
			x.text = mAction.prizeRubies.ToString();
		});
		Extension.ForEach(lblItemsCountArray, delegate(tk2dTextMesh x)
		{
			x.text = mAction.prizeItems.Count.ToString();
		});
	}

	private void ShowProtectHint()
	{
		if (mAction.productionProtect > 0)
		{
			// The hint appears only while protection is active.
			GUIHint.ShowHintLocal(productionProtectIcon.gameObject, new Vector2(-0.05f, 0.05f), Localize.Text("action_protect_hint", null), GUIHint.Corners.BottomLeft);
		}
	}

	private void ShowHelpHint()
	{
		GUIHint.ShowHintLocal(friendHelpIcon.gameObject, new Vector2(-0.05f, 0.05f), Localize.Text("action_help_hint", new { friendsHelp = mAction.friendsHelp }), GUIHint.Corners.BottomLeft);
	}

	public void GetToolsAnimation()
	{
		StartCoroutine(GetToolsRoutine());
	}

	private IEnumerator GetToolsRoutine()
	{
		float delay = 0.1f;
		// GetComponentsInChildren skips inactive objects here, so icons hidden in SetData are not
		// turned into pickups. Each remaining icon becomes a COLLECTION pickup at its map position
		// on the "GUI" layer, and its sprite is hidden, one every 0.1 seconds.
		GUICollectionItem[] toolIcons = GetComponentsInChildren<GUICollectionItem>();
		for (int i = 0; i < toolIcons.Length; i++)
		{
			Vector2 startPosition = AqGameMap.WorldToGameMap(toolIcons[i].transform.position);
			TilePickup item = TilePickup.Factory.Create(toolIcons[i].itemData.Name, toolIcons[i].itemData.Image, startPosition, TilePickup.eItemType.COLLECTION, 0, "GUI");
			Render.Getlayer_Pickups().AddTile(item);
			toolIcons[i].icon.gameObject.SetActive(false);
			yield return new WaitForSeconds(delay);
		}
	}
}
