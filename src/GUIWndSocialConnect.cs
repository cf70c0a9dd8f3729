/*
 * Offers login to the one network GetProviderToConnect returns and shows the login reward amount.
 * A login button turns on loading and starts the login one frame later through a coroutine;
 * OnLogin hides loading and closes the window on success. Close stores a flag in DataVault, and
 * only the first close opens the friends view. Which friends-help slot shows depends on
 * BreakdownEnabled.
 */
using System.Collections;
using UnityEngine;

public class GUIWndSocialConnect : GUIWindow
{
	public tk2dTextMesh lblBonus;
	public SpriteButton btnFBLogin, btnVKLogin;
	public GameObject FriendsHelpSlotA;
	public GameObject FriendsHelpSlotB;

	protected override void Start()
	{
		base.Start();

		Price reward = DataCore.Instance.GetRewardForSocialPost(SocialRewardType.Login);
		lblBonus.setText(StringConverter.ToString(reward.GetAmount()));

		var prov = Core.SocialManager.GetProviderToConnect();
		if (btnFBLogin != null)
		{
			// Only the button matching the offered provider is shown; a null provider hides both.
			btnFBLogin.gameObject.SetActive(prov is FacebookProvider);
		}
		if(btnVKLogin != null)
		{
			btnVKLogin.gameObject.SetActive(prov is VkontakteProvider);
		}

		FriendsHelpSlotA.SetActive(UserProfile.BreakdownEnabled);
		FriendsHelpSlotB.SetActive(!UserProfile.BreakdownEnabled);
	}

	public void FBLogin()
	{
		WindowsController.ShowLoading(true);
		StartCoroutine(FBLoginCoroutine());
	}

	IEnumerator FBLoginCoroutine()
	{
		// The login call starts on the next frame, after the loading indicator has been turned on.
		yield return 0;
		Core.SocialRelationService.Login(
			Core.SocialManager.GetProvider<FacebookProvider>(),
			OnLogin
		);
	}

	public void VKLogin()
	{
		WindowsController.ShowLoading(true);
		StartCoroutine(VKLoginCoroutine());
	}

	IEnumerator VKLoginCoroutine()
	{
		yield return 0;
		Core.SocialRelationService.Login(
			Core.SocialManager.GetProvider<VkontakteProvider>(),
			OnLogin
		);
	}

	void OnLogin(bool succeeded)
	{
		ALNOMEX.Log.Write("GUIWndSocialConnect", "OnLogin " + succeeded + " this=" + (this != null));
		WindowsController.ShowLoading(false);
		if (succeeded)
		{
			CloseSelf();
		}
	}

	public static bool ShownEarlier
	{
		get { return DataVault.GetBoolean("Social_Connect_Shown_Earlier", false); }
		set { DataVault.SetValue("Social_Connect_Shown_Earlier", value); }
	}

	public override void Close()
	{
		base.Close();

		// The flag is read before it is set, so ShowFriends runs on the first close only.
		if(!ShownEarlier)
		{
			SceneControl.Instance.ShowFriends();
		}
		ShownEarlier = true;
	}
}
