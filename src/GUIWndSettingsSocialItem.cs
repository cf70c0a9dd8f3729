/*
 * Drives one row of the social settings screen for the network chosen in socialPlatform. It looks
 * up the matching provider and hides the row when there is none or it is unavailable. Otherwise it
 * shows login or logout controls, the user name and avatar, a first-login reward and the auto-post
 * checkbox. UpdateState is the single refresh point: Start, OnEnable, resuming from pause and the
 * login, logout and toggle actions all call it. Those actions also schedule a second refresh one
 * second later through Invoke.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class GUIWndSettingsSocialItem : MonoBehaviour
{
	private SocialProvider mAttachedProvider;
	public GameObject item;
	public GameObject btnAchievements;
	public GameObject logIn;
	public GameObject logOut;
	public CheckBoxSpriteButton socialAutoPost;
	public tk2dTextMesh userName;
	private TextMesh userNameArial;
	public Renderer userPhoto;
	private FriendAvatarDownloader avatar;
	private GameObject avatarWaitAnimation;
	public GameObject rewardGroup;
	public tk2dTextMesh rewardText;
	public GUIWndSettingsSocialPlatform socialPlatform;
    public GameObject kakaoStory;
    public tk2dTextMesh kakaoMemberNumber;

	public bool autoEnableOnLogin = true;

	/// <summary>
	/// Platforms without a case here yield null, which UpdateState treats as unavailable, so the
	/// row is hidden.
	/// </summary>
	private static SocialProvider GetProvider(GUIWndSettingsSocialPlatform pf)
	{
        switch (pf)
        {
            case GUIWndSettingsSocialPlatform.Facebook: return Core.SocialManager.GetProvider<FacebookProvider>();
            case GUIWndSettingsSocialPlatform.Vkontakte: return Core.SocialManager.GetProvider<VkontakteProvider>();
            case GUIWndSettingsSocialPlatform.GooglePlayGameServices: return Core.SocialManager.GetProvider<GooglePlayGamesProvider>();
            case GUIWndSettingsSocialPlatform.GameCenter: return Core.SocialManager.GetProvider<GameCenterProvider>();
        }
        return null;
	}

	private void Start()
	{
		if (userPhoto != null)
		{
			// The spinner is built once, on the photo's layer and parent and 0.1 units nearer on z
			// so it draws in front of the photo, then hidden until a download uses it.
			if (avatarWaitAnimation == null)
			{
				avatarWaitAnimation = MiniLoadingAnimation.GetMiniloadingObject();
				avatarWaitAnimation.SetLayerRecursively(userPhoto.gameObject.layer);
				avatarWaitAnimation.transform.parent = userPhoto.transform.parent;
				avatarWaitAnimation.transform.position = new Vector3(userPhoto.transform.position.x, userPhoto.transform.position.y, userPhoto.transform.position.z - 0.1f);
			}
			avatarWaitAnimation.SetActive(false);
		}
		UpdateState();
	}

	private void OnEnable()
	{
		UpdateState();
	}

    /// <summary>
    /// Because of Conditional("UNUSED"), the compiler drops every call to trace unless that symbol
    /// is defined.
    /// </summary>
    [Conditional("UNUSED"), DebuggerHidden()]
    private static void trace(string f, params object[] ar)
	{
        ALNOMEX.Log.Trace("GUIWndSettingsSocialItem:" + f, ar);
	}

	/// <summary>
	/// Called by UpdateState with the provider's login flag: logOut is shown when logged in, logIn
	/// otherwise.
	/// </summary>
	private void setupLogin(bool logined)
	{
		if (logOut != null)
		{
			logOut.SetActive(logined);
		}
		if (logIn != null)
		{
			logIn.SetActive(!logined);
		}
		if (userName != null)
		{
			userName.gameObject.SetActive(logined);
			if (logined)
			{
                string name = mAttachedProvider.UserName;
				// The plain TextMesh is searched among the name's siblings, inactive ones
				// included, and handed to Utilities.setText together with the tk2d mesh.
				userNameArial = userName.transform.parent.GetComponentInChildren<TextMesh>(true);
                Utilities.setText(userName, name.IsNullOrEmpty() ? "(null)" : name, userNameArial);
			}
		}
		if (userPhoto != null)
		{
			// This early return skips only the avatar step; buttons and name are already set by
			// this point.
			if (mAttachedProvider == null || mAttachedProvider.graph == null || mAttachedProvider.graph.user == null)
			{
				return;
			}
			string avatarUrl = mAttachedProvider.graph.user.avatarUrl;
			// A new downloader is made only when there is none or the URL changed, so repeated
			// refreshes do not restart the same download.
			if (this.avatar == null || avatarUrl != this.avatar.url)
			{
				userPhoto.enabled = false;
				this.avatar = new FriendAvatarDownloader(SceneControl.Instance, userPhoto, avatarUrl, avatarWaitAnimation, mAttachedProvider.graph.user.gender);
			}
		}
	}

	private void setupReward()
	{
		// The reward group and text show only while the provider has never been logged in before.
		var first = !mAttachedProvider.IsLoginedBefore;
		if (rewardGroup != null)
		{
			rewardGroup.SetActive(first);
		}
		if (rewardText != null)
		{
			rewardText.gameObject.SetActive(first);
			if (first)
			{
                Price reward = mAttachedProvider.GetRewardForFirstLogin();
                // A rubies reward shows just its amount; any other price uses Price.ToString.
                if (reward.IsRubies())
                {
                    rewardText.text = reward.GetAmount().ToString();
                }
                else
                {
                    rewardText.text = reward.ToString();
                }
			}
		}
	}
	
	public void UpdateState()
	{
		mAttachedProvider = GetProvider(socialPlatform);
	
		if (mAttachedProvider == null || !mAttachedProvider.IsAvailable)
		{
			if (item != null)
			{
				item.SetActive(false);
			}
			return;
		}
		item.SetActive(true);
		setupLogin(mAttachedProvider.IsLogined);
		setupReward();
        if (socialAutoPost != null)
        {
            socialAutoPost.state = mAttachedProvider.IsEnabled;
        }
        if (kakaoStory != null)
        {
            // The story object and member count are always hidden by this refresh.
            kakaoStory.SetActive(false);
            if (kakaoMemberNumber)
            {
                kakaoMemberNumber.gameObject.SetActive(false);
            }
        }
		// Every refresh that reaches here, meaning the row is visible, pends a save.
		SceneControl.Instance.PendSave(false);
	}

	/// <summary>
	/// Callback form of UpdateState for the login and toggle services; the success flag is ignored.
	/// Unity's overloaded equality makes this == null true for a destroyed component, so a late
	/// callback does nothing.
	/// </summary>
	private void updateState(bool success)
	{
		if (this == null)
		{
			return;
		}
		this.UpdateState();
	}

	public void Login()
	{
		// The WaitingOperation gets 30 seconds and a callback that hides the loading indicator and
		// refreshes the row.
		WaitingOperation wo = new WaitingOperation(30f, delegate
		{
			showLoading(false);
			UpdateState();
		}, true);
		if (GUIWndSettings.CheckInternet())
		{
			// On success, posting is switched on when autoEnableOnLogin is set and it is still
			// off. The loading indicator is hidden only once the network session has started. The
			// row is refreshed and the waiting operation finished.
			Action<bool> onLogin = delegate(bool success)
			{
				if (success && this.autoEnableOnLogin && !this.mAttachedProvider.IsEnabled)
				{
					this.mAttachedProvider.SetEnabled(true);
				}
				UserNetworkSessionController.WaitForSessionStart(delegate
				{
					showLoading(false);
				}, this);
				updateState(success);
				wo.Finish();
			};
            wo.RunNext(delegate { Core.SocialRelationService.Login(mAttachedProvider, onLogin); }, false);
			// Invoke by method name refreshes once more a second later.
			this.Invoke("UpdateState", 1f);
		}
	}

	public void Logout()
	{
		// A Vkontakte provider may log out without an internet check; the others need
		// connectivity.
		if (mAttachedProvider is VkontakteProvider || GUIWndSettings.CheckInternet())
		{
			mAttachedProvider.Logout();
			UpdateState();
			this.Invoke("UpdateState", 1f);
		}
	}

    public void Unregister()
    {
        // Only KakaoProvider offers unregistering; for any other provider this does nothing. On
        // confirmation it shows loading, saves the scene state when loading is complete, then
        // unregisters.
        var kakao = mAttachedProvider as KakaoProvider;
        if (kakao != null)
        {
            WindowsController.EnqueueWindow(Prefabs.WndConfirmation, new GUIWndConfirmation.Params(
                Localize.Text("kakao_unregister_alert"),
                (answer) => { if (answer) { if (SceneControl.Instance != null) { WindowsController.ShowLoading(true); if (SceneControl.Instance.loadingComplete) { SceneControl.Instance.SaveState(null); } } kakao.Unregister(); } },
                true, Localize.Text("unregister"), Localize.Text("cancel")));
        }
    }

	public void Toggle()
	{
		if (GUIWndSettings.CheckInternet())
		{
			// Requests the opposite of the current enabled flag; updateState runs when the service
			// answers, and another refresh follows after one second.
			bool state = !mAttachedProvider.IsEnabled;
			Core.SocialRelationService.Toggle(mAttachedProvider, state, updateState);
			this.Invoke("UpdateState", 1f);
		}
	}

	public void ShowAchievements()
	{
		if (GUIWndSettings.CheckInternet())
		{
			// Does nothing when the provider does not implement ISupportAchievements.
			var ach = mAttachedProvider as ISupportAchievements;
			if (ach != null)
				ach.ShowAchievements();
		}
	}

	public void ShowLeaderBoards()
	{
		if (GUIWndSettings.CheckInternet())
		{
			var ach = mAttachedProvider as ISupportLeaderBoards;
			if (ach != null)
				ach.ShowLeaderBoards();
		}
	}
	
	private void showLoading(bool show)
	{
		WindowsController.ShowLoading(show);
	}
	
	private void OnApplicationPause(bool pauseStatus)
	{
		// Only resuming (pauseStatus false) triggers a refresh.
		if (!pauseStatus)
		{
			UpdateState();
		}
	}

	private void OnDestroy()
	{
		if (avatar != null)
		{
			// Stops any running avatar download when the row is destroyed.
			avatar.Stop();
		}
	}
}
