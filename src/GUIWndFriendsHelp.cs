/*
 * Plays out friends' help arriving for one building. Each help updates the panel. When the repair
 * completes, the buttons lock, and after a second the list hides and the repaired-by-friends
 * window is queued. When that window closes, the next help data is requested: empty data closes
 * this window, otherwise the panel and list return. If the list empties before the repair
 * completes, an invite-more window may be queued and the window closes after one second.
 */
using ALNOMEX;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class GUIWndFriendsHelp : GUIWindow
{
	public FriendsHelpPanelHelped helpPanel;
	public FriendsHelpList friendsList;
	public Animation repairCompleteAnimation;

	private bool repairCompleteAnimationRun;

	protected override void Start()
	{
		// The handlers are attached before base.Start, so no list event is missed.
		friendsList.HelpReceived += friendsList_HelpReceived;
		friendsList.BecomeEmpty += friendsList_BecomeEmpty;
		friendsList.SetFlyHelpToPos(helpPanel.buildingIcon.transform.position);
		base.Start();
	}

	void Share()
	{
		Core.SocialManager.StartActivity(8u, new System.Collections.Generic.Dictionary<string, string> {
				{"building", helpPanel.buildingIcon.buildingName}
			},
			true
		);
		CloseSelf();
	}

	void friendsList_BecomeEmpty()
	{
		if (!repairCompleteAnimationRun)
		{
			// The invite window appears only when there are at least 3 slots and the stored flag
			// is still 0.
			if (friendsList.slotsCount >= 3 &&
			    PlayerPrefs.GetInt("GuiWndInviteMoreFriends", 0) == 0)
			{
				WindowsController.EnqueueWindow(Prefabs.wndInviteMoreFriends);
			}
			Invoke("CloseSelf", 1);
		}
	}

	void friendsList_HelpReceived(int progress)
	{
		helpPanel.UpdateProgress(progress);

		//test: repair completed
		if (helpPanel.isRepaired && !repairCompleteAnimationRun)
		{
			// This flag keeps the repair sequence from running twice and stops BecomeEmpty from
			// closing the window during it.
			repairCompleteAnimationRun = true;

			friendsList.LockButtons();

			Timer.Delay(this, 1f, () => {
				friendsList.Hide();
				WindowsController.EnqueueWithInitHandler<GUIWindow>(
					Prefabs.wndRepairedByFriends,
					(wnd) => {
						helpPanel.buildingIcon.gameObject.SetActive(false);
						((GUIWndRepairedByFriends)wnd).SetData(helpPanel.building);
					},
					true,
					OnRepairedByFriendsClosed
				);
			});
		}
	}

	private void OnRepairedByFriendsClosed(GUIWindow wnd)
	{
		var wo = new WaitingOperation(15, CloseSelf);
		var cb2 = cbunch.Add<AskFriendData>((afd) => {
			wo.RunNext(() => {
				wo.Finish();
				// The callback can arrive after the window is destroyed; Unity's overloaded
				// comparison makes this false for a destroyed object.
				if (this != null)
				{
					if (afd.IsEmpty)
					{
						CloseSelf();
					}
					else
					{
						helpPanel.buildingIcon.gameObject.SetActive(true);
						helpPanel.Refresh();
						friendsList.Show();
						friendsList.UnlockButtons();
					}
				}
			});
		});
		GameFriendsManager.helpFix_RequestAuto(cb2.Succeed);
	}
}
