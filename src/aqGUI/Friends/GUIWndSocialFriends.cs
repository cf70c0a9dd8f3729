/*
 * Drives a social friends window that combines a friends list, an invite panel with one tab per
 * social provider, a help-progress panel and a holiday panel. Awake binds each tab to the provider
 * matching its GameObject name and subscribes to panel events, while Start shows a loading
 * overlay, reveals the contents and requests a list refresh. Asking SetData for the invite list
 * starts a coroutine that waits for the list fill to finish and then picks a provider to invite
 * with. Activating one tab deactivates the others, and modal-invite providers run their invite
 * dialog with window closing blocked until a callback returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALNOMEX;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

namespace aqGUI.Friends
{
	public class GUIWndSocialFriends : GUIWindow
	{
		public FriendsInvite friendsInvite;
		public FriendsInviteTab[] friendsInviteTabs;
		public FriendsList friendsList;
		public GameObject allContents;
		public FriendsHelpPanel helpPanel;
		public FriendsHolidayPanel holidayPanel;

		/// <summary>
		/// Cleared in Start and set by the OnFillFinish handler added in SetData; WaitFinishRefresh
		/// polls it once per frame.
		/// </summary>
		private bool _refreshFinished;

		public enum Tab
		{
			FriendsList,
			InviteList
		}

		public FriendsInviteTab GetFriendsInviteTab(string providerId) => GetInviteTab(providerId);

		public void PendInvite(string providerId)
		{
			// The list is inactive while the invite panel is active, so invites are ignored then;
			// a tab already Active is not invited again.
			if (!friendsList.isActive) return;

			var tab = GetInviteTab(providerId);
			if (tab != null && tab.state != FriendsInviteTab.States.Active)
				tab.Invite();
		}

		protected override void Awake()
		{
			base.Awake();

			foreach (var tab in friendsInviteTabs)
				SetupTab(tab);

			friendsInvite.ActivityChanged += friendsInvite_ActivityChanged;
			friendsList.HelpReceived += friendsList_HelpReceived;
			friendsList.InviteAnyOfProvider += friendsList_InviteAnyOfProvider;
			// Kept hidden until Start shows it.
			allContents.SetActive(false);
			helpPanel.Updated += () => friendsList.UpdateSlotStates();
			helpPanel.LoadingCanceled += CloseSelf;
			UpdateHolidayPanelVisibility();
			HolidayEvent.StateChanged += UpdateHolidayPanelVisibility;
			OnMouseWheel +=
				GUIWndSocialFriends_OnMouseWheel;
		}

		private void SetupTab(FriendsInviteTab tab)
		{
			var provider = Core.SocialManager.GetProvider(tab.name);
			tab.SetProvider(provider);
			tab.StateChanged += tabStateChanged;
			tab.Logined += tabLogined;
		}

		private void GUIWndSocialFriends_OnMouseWheel(float mouseScrollWheel)
		{
			// Only the sign of the delta is used, one step per event, so a delta of 0 scrolls by
			// -1.
			if (friendsInvite.isActive)
				friendsInvite.scroll.EmulateDragScrollDelta(mouseScrollWheel > 0f ? 1 : -1);
			else
				friendsList.scroll.EmulateDragScrollDelta(mouseScrollWheel > 0f ? 1 : -1);
		}

		private void UpdateHolidayPanelVisibility()
		{
			holidayPanel.gameObject.SetActive(HolidayEvent.isFreeCurrency);
		}

		[UsedImplicitly]
		private void SetData(Tab tabToOpen = Tab.FriendsList)
		{
			if (tabToOpen == Tab.InviteList)
			{
				StartCoroutine(WaitFinishRefresh());
				// Each InviteList call adds another subscription to OnFillFinish.
				friendsList.OnFillFinish += () => _refreshFinished = true;
			}
		}

		private IEnumerator WaitFinishRefresh()
		{
			while (!_refreshFinished)
			{
				yield return new WaitForEndOfFrame();
			}

			FriendsInviteTab friendsInviteTabFB = GetInviteTab("fb");
			FriendsInviteTab friendsInviteTabVK = GetInviteTab("vk");

			// VK is chosen when both tabs exist, FB is not logged in and VK is available;
			// otherwise FB is chosen if available. Otherwise the first available, logged-in
			// provider that supports the invite modal shows it, and if there is none nothing
			// happens.
			if (friendsInviteTabFB != null &&
			    friendsInviteTabVK != null &&
			    friendsInviteTabFB.provider != null && !friendsInviteTabFB.provider.IsLogined &&
			    friendsInviteTabVK.provider != null && friendsInviteTabVK.provider.IsAvailable)
			{
				friendsInviteTabVK.Invite();
			}
			else if (friendsInviteTabFB != null && friendsInviteTabFB.provider != null && friendsInviteTabFB.provider.IsAvailable)
			{
				friendsInviteTabFB.Invite();
			}
			else
			{
				var provider =
					Core.SocialManager.GetProviders(SocialCaps.InviteModal).FirstOrDefault(p => p.IsAvailable && p.IsLogined);
				if (provider != null)
				{
					provider.ShowInviteModal();
				}
			}
		}

		private void OnDestroy()
		{
			HolidayEvent.StateChanged -= UpdateHolidayPanelVisibility;

			if (friendsInviteTabs == null) return;
			foreach (var tab in friendsInviteTabs)
				if (tab != null && tab.provider != null)
					tab.SetProvider(null);
		}

		private FriendsInviteTab GetInviteTab(string providerId)
		{
			// The first tab whose name equals the id wins; the result is null if no tab matches.
			foreach (var tab in friendsInviteTabs)
				if (providerId == tab.name)
					return tab;

			return null;
		}

		private void friendsList_InviteAnyOfProvider(string providerId)
		{
			var tab = GetInviteTab(providerId);
			if (tab != null)
				tab.Invite();
		}

		private void friendsList_HelpReceived(int progress)
		{
			helpPanel.UpdateProgress(progress);
		}

		private void tabStateChanged(FriendsInviteTab sender)
		{
			if (sender.state == FriendsInviteTab.States.Active)
			{
				// Tab names are compared to provider ids, so a tab's name must equal its
				// provider's id.
				foreach (var tab in friendsInviteTabs)
					if (tab.name != sender.provider.providerId)
						tab.Deactivate();

				if (sender.provider.graph.isInviteToApplicationModal)
				{
					// For modal-invite providers the tab does not stay active; the invite runs
					// through the provider's dialog instead.
					sender.Deactivate();
					InviteWithProvider(sender.provider);
				}
			}
		}

		private void InviteWithProvider(SocialProvider provider)
		{
			// Both callbacks clear this flag, so closing stays blocked only while the invite is
			// pending.
			closingProhibited = true;
			WindowsController.ShowLoading(true, null);
			Timer.Delay(0.5f, () =>
			{
				provider.graph.InviteToApplication(Localize.Text("fb_invite_message", null),
					(IList<string> invitedIds) =>
					{
						Log.Write("GUIWndSocialFriends", " Invite succeeded");
						closingProhibited = false;
						WindowsController.ShowLoading(false, null);

						// Ids are forwarded only when at least one friend was invited.
						if (invitedIds.Count > 0)
						{
							GameFriendsManager.invite(provider.providerId, new List<string>(invitedIds).ToArray(), null, null, null);
						}
					},
					(string msg) =>
					{
						Log.Error(" failed: " + msg);
						closingProhibited = false;
						// On failure every window is closed and a loading error popup is shown.
						WindowsController.Instance.CloseAllWindows(false);
						GUIErrorPopup.ShowLoadingError();
					}, null, null);
			});
		}

		private void tabLogined(FriendsInviteTab sender)
		{
			friendsList.PendRefresh(false);
		}
		
		protected override void Start()
		{
			this._refreshFinished = false;
			// The flag is cleared before the refresh, so a later InviteList request waits for this
			// fill.
			WindowsController.ShowLoading(true, CloseSelf);

			allContents.SetActive(true);
			friendsList.isActive = true;
			friendsList.PendRefresh(true);
			friendsList.SetFlyHelpToPos(helpPanel.buildingIcon.transform.position);

			base.Start();
			
			if (DataCore.Instance.questManager.quests.Exists(q => q.name == "l5q7"))
			{
				SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.WndFriendsOpened);
			}
		}

		private void friendsInvite_ActivityChanged(bool isActive)
		{
			// The list and invite panel are never active together; returning to the list requests
			// a new refresh.
			friendsList.isActive = !isActive;
			if (!isActive) friendsList.PendRefresh(true);
		}

		public void Refresh()
		{
			// Re-runs all of Start, including base.Start and the tutorial step check.
			Start();
		}

		void chk(bool succeeded)
		{
			WindowsController.ShowLoading(false, null);
			friendsList.PendRefresh(false);
		}
	}
}
