/*
 * Lets the player ask friends for holiday money once by posting a social activity. If no provider
 * can post, it connects a login tab and starts the activity after login through a one-shot
 * handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendsHolidayPanel : MonoBehaviour
{
	public GUIWndSocialFriends window;
	public GameObject askButton;
	public tk2dTextMesh timer;

	void Awake()
	{
		askButton.SetActive(true);
		timer.gameObject.SetActive(false);
	}

	void AskHolidayMoney()
	{
		// Once asked, further presses do nothing; StartAskActivity also greys out the button.
		if (asked)
		{
			return;
		}

		if (Core.SocialManager.IsAnyProviderLogined(SocialCaps.Posting))
		{
			StartAskActivity();
		}
		else
		{
			FriendsInviteTab tab;

			VkontakteProvider vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
			FacebookProvider fbProvider = Core.SocialManager.GetProvider<FacebookProvider>();

			// Tab order: a provider logged in before wins, VK first. Otherwise the interface
			// language picks VK for ru and Facebook for everything else.
			if (vkProvider.IsLoginedBefore)
			{
				tab = window.GetFriendsInviteTab(vkProvider.providerId);
			}
			else if (fbProvider.IsLoginedBefore)
			{
				tab = window.GetFriendsInviteTab(fbProvider.providerId);
			}
			else if (Localize.GetISO639_1_LanguageCode() == "ru")
			{
				tab = window.GetFriendsInviteTab(vkProvider.providerId);
			}
			else
			{
				tab = window.GetFriendsInviteTab(fbProvider.providerId);
			}

			// Only one login handler stays subscribed: any handler still pending on the previous
			// tab is detached before the new one is added.
			if (loginTab != null)
			{
				loginTab.Logined -= loginHandler;
			}

			Action<FriendsInviteTab> onLogin = null;
			onLogin = (FriendsInviteTab sender) =>
			{
				// The handler removes itself and clears the saved pair, so it runs at most once
				// per login.
				sender.Logined -= onLogin;
				loginTab = null;
				loginHandler = null;
				StartAskActivity();
			};

			loginTab = tab;
			loginHandler = onLogin;
			tab.Logined += onLogin;

			tab.Connect();
		}
	}

	void StartAskActivity()
	{
		Core.SocialManager.StartActivity(7, new Dictionary<string, string>() { { "building", "holiday_event" } }, true);
		askButton.GetComponentInChildren<tk2dBaseSprite>().blackAndWhite = true;
		asked = true;
	}

	bool asked = false;
	FriendsInviteTab loginTab;
	Action<FriendsInviteTab> loginHandler;
}
