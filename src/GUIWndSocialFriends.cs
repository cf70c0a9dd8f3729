/*
 * Friends window with a friends list and one invite tab per social provider; each tab's GameObject
 * name is the provider id. Awake links the tabs to providers, subscribes to events and keeps the
 * content hidden. Start shows loading, which closes the window if cancelled, reveals the content
 * and refreshes the list. Opening the invite view makes the list inactive and returning refreshes
 * it. Activating a tab deactivates the others, and providers with a modal invite go through
 * InviteWithProvider. SetData with InviteList opens an invite once the list has filled. OnDestroy
 * detaches the providers and the holiday handler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIWndSocialFriends : GUIWindow
{
	public enum Tab
	{
		FriendsList,
		InviteList
	}

	public FriendsInvite friendsInvite;
	public FriendsInviteTab[] friendsInviteTabs;
	public FriendsList friendsList;
	public GameObject allContents;
	public FriendsHelpPanel helpPanel;
	public FriendsHolidayPanel holidayPanel;

	public FriendsInviteTab GetFriendsInviteTab(string providerId) { return GetInviteTab(providerId); }

	public void PendInvite(string providerId)
	{
		if (friendsList.isActive)
		{
			var ivtab = GetInviteTab(providerId);
			// A tab that is already active is not invited again.
			if (ivtab != null && ivtab.state != FriendsInviteTab.States.Active)
			{
				ivtab.Invite();
			}
		}
	}


	protected override void Awake()
	{
		base.Awake();

		// SetupTab looks up the provider by the tab's name, so tab names must match provider ids.
		foreach (var tab in friendsInviteTabs)
		{
			SetupTab(tab);
		}
		friendsInvite.ActivityChanged += friendsInvite_ActivityChanged;
		friendsList.HelpReceived += friendsList_HelpReceived;
		friendsList.InviteAnyOfProvider += friendsList_InviteAnyOfProvider;
		allContents.SetActive(false);
		// Help progress refreshes the slot states; cancelling the panel's loading closes the
		// window.
		helpPanel.Updated += () => friendsList.UpdateSlotStates();
		helpPanel.LoadingCanceled += () => CloseSelf();

		UpdateHolidayPanelVisibility();
		HolidayEvent.StateChanged += UpdateHolidayPanelVisibility;

		OnMouseWheel += GUIWndSocialFriends_OnMouseWheel;
	}

	private void SetupTab(FriendsInviteTab tab)
	{
		var provider = Core.SocialManager.GetProvider(tab.name);
		tab.SetProvider(provider);
		tab.StateChanged += tabStateChanged;
		tab.Logined += tabLogined;
	}

	void GUIWndSocialFriends_OnMouseWheel(float mouseScrollWheel)
	{
		if (friendsInvite.isActive)
		{
			// Only the direction of the wheel is used: a delta of 0.1 or 3 both scroll by one
			// step.
			friendsInvite.scroll.EmulateDragScrollDelta(mouseScrollWheel > 0 ? 1 : -1);
		}
		else
		{
			friendsList.scroll.EmulateDragScrollDelta(mouseScrollWheel > 0 ? 1 : -1);
		}
	}

	private void UpdateHolidayPanelVisibility()
	{
		holidayPanel.gameObject.SetActive(HolidayEvent.isFreeCurrency);
	}

	private void SetData(Tab tabToOpen = Tab.FriendsList)
	{
		if (tabToOpen == Tab.InviteList)
		{
			// The choice waits until the list has filled. For example, FB signed out with VK
			// available opens VK; with FB signed in and available, FB opens.
			friendsList.OnFillFinish += () => {
				var fb = GetInviteTab("fb");
				var vk = GetInviteTab("vk");

				// If only VK is available — open it
				if (!fb.provider.IsLogined && vk.provider.IsAvailable)
				{
					vk.Invite();

				}
				// If FB is available – open it
				else if (fb.provider.IsAvailable)
				{
					fb.Invite();
				}
				// If any other available – open it
				else
				{
					var prov = Core.SocialManager.GetProviders(SocialCaps.InviteModal)
						.FirstOrDefault(p => p.IsAvailable && p.IsLogined);
					if (prov != null)
					{
						prov.ShowInviteModal();
					}
				}
			};
		}
	}

	void OnDestroy()
	{
		// HolidayEvent.StateChanged lives beyond this window, so the handler must come off here.
		HolidayEvent.StateChanged -= UpdateHolidayPanelVisibility;

		foreach (var tab in friendsInviteTabs)
		{
			tab.SetProvider(null);
		}
	}

	FriendsInviteTab GetInviteTab(string providerId)
	{
		foreach (var tab in friendsInviteTabs)
		{
			if (providerId == tab.name)
			{
				return tab;
			}
		}
		return null;
	}

	void friendsList_InviteAnyOfProvider(string providerId)
	{
		var ivtab = GetInviteTab(providerId);
		if (ivtab != null)
		{
			ivtab.Invite();
		}
	}

	void friendsList_HelpReceived(int progress)
	{
		helpPanel.UpdateProgress(progress);
	}

	private void tabStateChanged(FriendsInviteTab sender)
	{
		if (sender.state == FriendsInviteTab.States.Active)
		{
			foreach (var t in friendsInviteTabs)
			{
				// Tabs are matched to providers by name against providerId.
				if (t.name != sender.provider.providerId)
				{
					t.Deactivate();
				}
			}

			// Providers with a modal invite leave the tab inactive and invite directly.
			if(sender.provider.graph.isInviteToApplicationModal)
			{
				sender.Deactivate();
				InviteWithProvider(sender.provider);
			}
		}
	}

	void InviteWithProvider(SocialProvider provider)
	{
		// Closing is blocked until the invite returns either way. A success closes the loading
		// window; a failure closes every window and shows an error; an empty invite list sends
		// nothing to the server.
		closingProhibited = true;
		WindowsController.ShowLoading(true);
		Timer.Delay(0.5f, () => {
				provider.graph.InviteToApplication(
					Localize.Text("fb_invite_message"),
					delegate(IList<string> invited_ids) {
						ALNOMEX.Log.Write("GUIWndSocialFriends", " Invite succeeded");
						closingProhibited = false;
						WindowsController.ShowLoading(false);
						if (invited_ids.Count > 0)
						{
							GameFriendsManager.invite(
								provider.providerId,
								new List<string>(invited_ids).ToArray()
							);
						}
					},
					msg => {
						ALNOMEX.Log.Error(" failed: " + msg);
						closingProhibited = false;
						WindowsController.Instance.CloseAllWindows(false);
						GUIErrorPopup.ShowLoadingError();
					}
				);
			}
		);
	}

	void tabLogined(FriendsInviteTab sender)
	{
		// Logging in through a tab reloads the list.
		friendsList.PendRefresh(false);
	}

	protected override void Start()
	{
		// Cancelling this loading closes the window.
		WindowsController.ShowLoading(true, () => CloseSelf());
		allContents.SetActive(true);
		friendsList.isActive = true;
		friendsList.PendRefresh(true);
		friendsList.SetFlyHelpToPos(helpPanel.buildingIcon.transform.position);
		base.Start();

		// The tutorial step only runs while the quest "l5q7" is in the quest list.
		if (DataCore.Instance.questManager.quests.Exists(q => q.name == "l5q7"))
		{
			SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.WndFriendsOpened);
		}
	}

	private void friendsInvite_ActivityChanged(bool isActive)
	{
		// The list is inactive while the invite view is open, and is refreshed when that view
		// closes.
		friendsList.isActive = !isActive;
		if (!isActive)
		{
			friendsList.PendRefresh(true);
		}
	}

	public void Refresh()
	{
		// Refresh runs the whole Start again, including base.Start.
		Start();
	}

	// The player's card's connect button (shown when signed in nowhere): the network offered to connect, its answer reloads the list.
	private void Connect()
	{
		WindowsController.ShowLoading(true);
		Core.SocialRelationService.Login(Core.SocialManager.GetProviderToConnect(), OnLoginResult);
	}

	private void OnLoginResult(bool succeeded)
	{
		WindowsController.ShowLoading(false);
		// The tabs take the networks' login anew: the one joined goes on to Invite, as its tab's own login leaves it.
		foreach (var tab in friendsInviteTabs)
			tab.SetProvider(tab.provider);
		friendsList.PendRefresh(false);
	}
}
