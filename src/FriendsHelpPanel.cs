/*
 * Shows the building the player asked friends to repair, its help progress, and an ask-help button
 * that turns into a countdown while reminding is not allowed. Once the game has loaded, it fetches
 * the user profile, then either requests the next building or refreshes from the current ask data.
 * UpdateProgress is called as helps are confirmed and advances the progress. When progress reaches
 * need, it queues the repaired window, and closing that window requests the next building.
 */
using System;
using UnityEngine;

public partial class FriendsHelpPanel : FriendsHelpPanelCommon
{
	public GameObject stateNeedHelp;
	public GameObject stateNoBuilding;
	public SpriteButton btnAskHelp;
	public tk2dTextMesh lblAskHelp;
	public tk2dTextMesh lblAskHelpTimer;

	public event Action Updated;
	public event Action LoadingCanceled;

	bool repairCompleteAnimationRun = false;
	bool justRepaired = false;

	bool canAskHelp = true;

	public override void Start()
	{
		// While the game is loading, the panel hides itself and schedules Start again one second
		// later, so it appears only after loading ends.
		if (AquapolisGameRules.isLoading)
		{
			Invoke("Start", 1f);
			// It is used to call Start when the window is not active
			gameObject.SetActive(false);

			return;
		}
		else if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
		}

		base.Start();

		Utilities.setText(lblAskHelp, Localize.Text("button_ask_help"));

		UpdateCanAskHelp(true);

		var cb = cbunch.Add<IGameFriend>(gf => {
			if (GameFriendsManager.CurrentAskFriendData.IsEmpty)
			{
				AutoRequestNextBuilding();
			}
			else
			{
				Refresh();
			}
		}, onFailed);

		GameFriendsManager.GetUserProfile(false, cb.Succeed, cb.Fail);
	}

	void Update()
	{
		UpdateCanAskHelp();
	}

	void UpdateCanAskHelp(bool forceUpdate = false)
	{
		// The button and timer are swapped only when CanRemindHelp changes or the update is
		// forced, but the timer text below is rewritten every frame while waiting.
		if (forceUpdate || canAskHelp != GameFriendsManager.CanRemindHelp)
		{
			canAskHelp = GameFriendsManager.CanRemindHelp;
			btnAskHelp.gameObject.SetActive(canAskHelp);
			lblAskHelpTimer.gameObject.SetActive(!canAskHelp);
		}

		if (!canAskHelp)
		{
			// Remaining time is RemindHelpStamp plus REMIND_HELP_TIMEOUT minus now, cut to whole
			// seconds.
			Utilities.setText(lblAskHelpTimer, Localize.Text("button_ask_help_timer") + " " + Utilities.timeFromInt((int)(DataCore.Instance.RemindHelpStamp + GameFriendsManager.REMIND_HELP_TIMEOUT - DateTime.UtcNow).TotalSeconds));
		}
	}

	public void UpdateProgress(int progress)
	{
		// Each call uses up one pending help, even when the progress value is then ignored.
		curentHelpsCount--;
		StartCoroutine(RunHelpAnimation());
		// Progress that is not higher than the known value, or that arrives while the repaired
		// window is pending, changes nothing further.
		if (progress > askFriendData.progress && !justRepaired)
		{
			askFriendData.progress = progress;
		}
		else
		{
			return;
		}
		RefreshProgress();

		var cb = cbunch.Add<IGameFriend>(gf => {
			if (askFriendData.progress >= askFriendData.need)
			{
				repairCompleteAnimationRun = true;
				justRepaired = true;

				if (!WindowsController.Instance.IsOpenedOrEnqueued(Prefabs.wndRepairedByFriends))
				{
					WindowsController.EnqueueWithInitHandler<GUIWindow>(Prefabs.wndRepairedByFriends, delegate(GUIWindow wnd)
					                 {
						buildingIcon.gameObject.SetActive(false);
						((GUIWndRepairedByFriends)wnd).SetData(building);
					},
					true,
					delegate(GUIWindow a)
					{
						// Closing the repaired window unlocks confirm buttons, requests the next
						// building and lets progress updates through again.
						FriendsListSlot.ConfirmHelpBtnLock = false;
						AutoRequestNextBuilding();
						justRepaired = false;
					});
				}
			}
			else if (!repairCompleteAnimationRun && curentHelpsCount == 0 && startHelpsCount >= 3 && PlayerPrefs.GetInt("GuiWndInviteMoreFriends", 0) == 0)
			{
				// Reached only when this was the last pending help of a batch of at least three,
				// no repair completed, and the preference is still 0. Example: startHelpsCount 3
				// and three calls bring curentHelpsCount to 0.
				WindowsController.EnqueueWindow(Prefabs.wndInviteMoreFriends);
			}
		}, onFailed);
		
		GameFriendsManager.GetUserProfile(true, cb.Succeed, cb.Fail);
	}

	public override void Refresh()
	{
		stateNeedHelp.SetActive(true);

		base.Refresh();

		stateNeedHelp.SetActive(askFriendData.building != null);
		stateNoBuilding.SetActive(askFriendData.building == null);
		// Without a building, the panel stays visible only when breakdowns are enabled.
		gameObject.SetActive(UserProfile.BreakdownEnabled || askFriendData.building != null);

		Updated.Fire();
	}
	
	public void AskHelp()
	{
		if (!GameFriendsManager.CanRemindHelp)
		{
			return;
		}

		var cb = cbunch.Add(() => {
			UpdateCanAskHelp();
		}, onFailed);
		
		GameFriendsManager.helpFix_RequestRemind(cb.Succeed, cb.Fail);
	}

	void onFailed()
	{
		GUIErrorPopup.ShowLoadingError();
	}
}
