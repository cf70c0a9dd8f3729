/*
 * Runs a building's friend-help panel: asking friends for help, reminding them, a countdown to the
 * next reminder, progress toward the helps needed, and the social-login and no-internet states.
 * SetBuilding schedules RecalcHelps. RecalcHelps updates the ask data through GameFriendsManager
 * and, when that ask is for another building, requests the help count for this one. The result
 * lands in askFriendData, and Refresh then picks which buttons and progress bar show. Ask, Remind
 * and login send requests whose callbacks are registered on the shared bunch and end in Refresh
 * and the AskedOrReminded event. The building named "quest_house23" takes its own path, with a
 * fixed 0/1 bar and tutorial hooks.
 */
using System;
using ALNOMEX;
using UnityEngine;

public class BuildingBrokenFriendsHelp : MonoBehaviour
{
	public event Action AskedOrReminded;
	private void Start()
	{
		// Reuses a CancelableBehaviour's bunch from this object or a parent, adding one here only
		// when none exists, so every request callback below is registered on that bunch.
		CancelableBehaviour cancelableBehaviour = this.gameObject.GetComponentInParent<CancelableBehaviour>();
		CancelableBunch cancelableBunch;
		if (cancelableBehaviour != null)
		{
			cancelableBunch = cancelableBehaviour.bunch;
		}
		else
		{
			cancelableBunch = this.gameObject.AddComponent<CancelableBehaviour>().bunch;
		}
		this.cbunch = cancelableBunch;
		this.askMiniLoading = new MiniLoadingAnimation(this.btnAsk.gameObject, false);
		this.CreateLoadingAnim();
		// Runs before any data has loaded, so the first pass works from the default askFriendData.
		this.Refresh();
	}
	private void Update()
	{
		if (this.btnAskLater.gameObject.activeInHierarchy)
		{
			// Countdown target is the last reminder stamp plus the timeout. For example, if that
			// point is 89.7 s away, the (int) cast shows 89 s in HH_MM_SS.
			DateTime remindHelpStamp = DataCore.Instance.RemindHelpStamp + GameFriendsManager.REMIND_HELP_TIMEOUT;
			TimeSpan t = remindHelpStamp - DateTime.UtcNow;
			// Once the timeout has passed, Refresh re-decides between the remind and ask-later
			// buttons instead of showing a negative time.
			if (t.TotalSeconds < 0.0)
			{
				this.Refresh();
			}
			else
			{
				Utilities.setText(this.txtAskLater, Localize.Text("button_ask_help_timer", null) + " " + Utilities.timeFromInt((int)t.TotalSeconds, Utilities.TimeFormat.HH_MM_SS));
			}
		}
	}
	private void CreateLoadingAnim()
	{
		// The spinner is placed under the progress bar's parent and at its position, and given
		// this panel's layer so the same camera draws it; it starts hidden.
		this.loadingAnim = MiniLoadingAnimation.GetMiniloadingObject();
		this.loadingAnim.transform.parent = this.progressBar.transform.parent;
		this.loadingAnim.transform.position = this.progressBar.transform.position;
		this.loadingAnim.SetLayerRecursively(this.gameObject.layer);
		this.loadingAnim.SetActive(false);
	}
	private bool isLogined
	{
        get { return Core.SocialManager.GetProvider<FacebookProvider>().IsLogined || 
                     Core.SocialManager.GetProvider<VkontakteProvider>().IsLogined; }
	}
	private bool hasInternet
	{
		get
		{
			// Also false once FailLoading has set loadingFailed. Nothing in this class clears that
			// flag, so the panel then stays in its no-internet view.
			return Application.internetReachability != NetworkReachability.NotReachable && UserNetworkSessionController.IsSessionStarted && !this.loadingFailed;
		}
	}
	public void SetBuilding(ITileBuilding building)
	{
		this.pendedBuilding = building;
		// Unity calls RecalcHelps by name after 0.1 s; each SetBuilding call schedules its own
		// call.
		this.Invoke("RecalcHelps", 0.1f);
	}
	private void RecalcHelps()
	{
		if (!this.hasInternet)
		{
			this.Refresh();
			return;
		}
		// When no provider is logged in, nothing is requested; the login buttons shown by Refresh
		// lead to OnLogin, which calls back here.
		if (this.isLogined)
		{
			this.loadingAnim.SetActive(true);
			IAsyncCallback asyncCallback = this.cbunch.Add(new Action(this.OnAskFriendDataUpdated), new Action(this.FailLoading));
			// Success goes to OnAskFriendDataUpdated and failure to FailLoading, both through the
			// cancelable bunch.
			GameFriendsManager.UpdateAskFriendData(new Action(asyncCallback.Succeed), new Action(asyncCallback.Fail));
		}
	}
	public void Refresh()
	{
		// The quest building skips the internet and login checks entirely: only the Ask button,
		// with an arrow, and a 0/1 bar show.
		if (this.pendedBuilding != null && this.pendedBuilding.Name == "quest_house23")
		{
			this.progressBar.gameObject.SetActive(false);
			this.progressBarInactive.gameObject.SetActive(false);
			this.btnAsk.gameObject.SetActive(false);
			this.btnRemind.gameObject.SetActive(false);
			this.btnFBLogin.gameObject.SetActive(false);
			this.btnVKLogin.gameObject.SetActive(false);
			this.btnAskLater.gameObject.SetActive(false);
			AskFriendData currentAskFriendData = GameFriendsManager.CurrentAskFriendData;
			this.btnAsk.gameObject.SetActive(true);
			this.btnRemind.gameObject.SetActive(false);
			this.btnAskLater.gameObject.SetActive(false);
			this.SetFakeProgressWOF();
			Render.MakeArrowForSprite(this.btnAsk.gameObject, Render.ArrowType.top);
		}
		else
		{
			this.txtNoInternet.gameObject.SetActive(!this.hasInternet);
			if (!this.hasInternet)
			{
				this.progressBar.gameObject.SetActive(false);
				this.progressBarInactive.gameObject.SetActive(false);
				this.connectBlock.SetActive(false);
				this.btnAsk.gameObject.SetActive(false);
				this.btnRemind.gameObject.SetActive(false);
				this.btnAskLater.gameObject.SetActive(false);
			}
			else
			{
				// Logged-in state. For example, if askFriendData.building is A and the current ask
				// is for B, Ask shows with the inactive bar. If both are A, the bar is active, and
				// CanRemindHelp picks Remind or the ask-later countdown.
				bool logined = this.isLogined;
				this.connectBlock.SetActive(!logined);
				if (!logined)
				{
					this.progressBar.gameObject.SetActive(false);
					this.progressBarInactive.gameObject.SetActive(false);
					this.btnAsk.gameObject.SetActive(false);
					this.btnRemind.gameObject.SetActive(false);
                    this.btnFBLogin.gameObject.SetActive(Core.SocialManager.GetProvider<FacebookProvider>().IsAvailable);
					this.btnVKLogin.gameObject.SetActive(false);
					this.btnAskLater.gameObject.SetActive(false);
				}
				else
				{
					AskFriendData currentAskFriendData = GameFriendsManager.CurrentAskFriendData;
					this.btnAsk.gameObject.SetActive(logined && this.askFriendData.building != null && this.askFriendData.building != currentAskFriendData.building);
					this.btnRemind.gameObject.SetActive(GameFriendsManager.CanRemindHelp && logined && this.askFriendData.building != null && this.askFriendData.building == currentAskFriendData.building);
					this.btnAskLater.gameObject.SetActive(!GameFriendsManager.CanRemindHelp && logined && this.askFriendData.building != null && this.askFriendData.building == currentAskFriendData.building);
					this.SetProgress(logined && this.askFriendData.building != null && this.askFriendData.building == currentAskFriendData.building);
				}
			}
		}
	}
	private void SetFakeProgressWOF()
	{
		this.progressBar.gameObject.SetActive(true);
		this.progressBarInactive.gameObject.SetActive(false);
		this.progressBar.setValue(0f);
		Utilities.setText(this.txtProgress, "0/1");
	}
	private void SetProgress(bool active)
	{
		this.progressBar.gameObject.SetActive(active);
		this.progressBarInactive.gameObject.SetActive(!active);
		if (active)
		{
			// Fills the bar with progress over need, e.g. 2 of 5 gives 0.4 and the text "2/5".
			this.progressBar.setValue((float)this.askFriendData.progress / (float)this.askFriendData.need);
			Utilities.setText(this.txtProgress, string.Concat(new object[]
			{
				this.askFriendData.progress,
				"/",
				this.askFriendData.need
			}));
		}
		else
		{
			// The inactive bar still fills to progress over need, but its text always reads 0 over
			// need.
			this.progressBarInactive.setValue((float)this.askFriendData.progress / (float)this.askFriendData.need);
			Utilities.setText(this.txtProgressInactive, "0/" + this.askFriendData.need);
		}
	}
	public void Ask()
	{
		ITileBuilding building = GameFriendsManager.CurrentAskFriendData.building;
		if (this.pendedBuilding != null && this.pendedBuilding.Name == "quest_house23")
		{
			WindowsController.Instance.CloseAllWindows(false);
			Render.MakeArrowForSprite(SceneControl.Instance.mainUIController.markerNewHelp.transform.parent.gameObject, Render.ArrowType.top);
			// A new ask for the quest building is sent only if the current ask is not already for
			// it; the tutorial step fires only while quest "l5q7" is in the quest list.
			if (building != this.pendedBuilding)
			{
				this.ChangeBuilding();
			}
			if (DataCore.Instance.questManager.quests.Exists((IQuest q) => q.name == "l5q7"))
			{
				SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.AskHelpPressed);
			}
		}
		else if (building != null && building == this.pendedBuilding)
		{
			// Pressing Ask for the building that already holds the ask does nothing.
			return;
		}
		else if (building == null || GameFriendsManager.CurrentAskFriendData.progress == 0)
		{
			// With no current ask, or one with no help received yet, the ask moves straight away;
			// otherwise WndChangeBuildingHelp is queued with ChangeBuilding as its action.
			this.ChangeBuilding();
		}
		else
		{
			WindowsController.EnqueueWindow(Prefabs.WndChangeBuildingHelp, new Action(this.ChangeBuilding), true, null, null);
		}
	}
	private void ChangeBuilding()
	{
		// The asked flag stops a second request while one is in flight, and it is shared with
		// Remind.
		if (this.asked)
		{
			return;
		}
		this.asked = true;
		this.askMiniLoading.active = true;
		this.btnAsk.gameObject.SetActive(false);

		IAsyncCallback<AskFriendData> asyncCallback = this.cbunch.Add<AskFriendData>(
			delegate(AskFriendData afd)
			{
				// Unity's destroyed-object check: the panel may be gone by the time the server
				// answers, so the callback touches nothing.
				if (!this)
				{
					return;
				}
				this.askMiniLoading.active = false;
				this.OnAskedOrReminded();
			}, delegate
			{
				if (!this)
				{
					return;
				}
				this.askMiniLoading.active = false;
				// On failure the Ask button comes back so the player can see the state, and an
				// error popup shows.
				this.btnAsk.gameObject.SetActive(true);
				GUIErrorPopup.ShowLoadingError();
			});
		GameFriendsManager.helpFix_Request(this.askFriendData.calculationId, this.askFriendData.building, new Action<AskFriendData>(asyncCallback.Succeed), new Action(asyncCallback.Fail), true);
	}
	private void Remind()
	{
		// A reminder is sent only while GameFriendsManager allows it and no other ask or remind
		// has started from this panel.
		if (this.asked || !GameFriendsManager.CanRemindHelp)
		{
			return;
		}
		this.asked = true;
		IAsyncCallback asyncCallback = this.cbunch.Add(delegate
		{
			this.btnRemind.gameObject.SetActive(false);
			this.OnAskedOrReminded();
		}, delegate
		{
			GUIErrorPopup.ShowLoadingError();
		});
		GameFriendsManager.helpFix_RequestRemind(new Action(asyncCallback.Succeed), new Action(asyncCallback.Fail));
	}
	// The login button (shown when signed in nowhere): Facebook's login, whose answer refreshes the help.
	private void FBLogin()
	{
		Core.SocialRelationService.Login(Core.SocialManager.GetProvider<FacebookProvider>(), OnLogin);
	}
	private void OnLogin(bool success)
	{
		if (success)
		{
			// Waits for the network session first, because hasInternet is false until it starts.
			// Refresh then swaps the login buttons out, and RecalcHelps loads the data.
			UserNetworkSessionController.WaitForSessionStart(delegate
			{
				this.Refresh();
				this.RecalcHelps();
			}, this);
		}
	}
	private void OnAskedOrReminded()
	{
		// Both buttons are hidden before Refresh so that only Refresh's rules decide what comes
		// back, and then listeners are told.
		this.btnAsk.gameObject.SetActive(false);
		this.btnRemind.gameObject.SetActive(false);
		this.Refresh();
		this.AskedOrReminded.Fire();
	}
	private void FailLoading()
	{
		// Sets the flag first so the Refresh call below shows the no-internet state.
		this.loadingFailed = true;
		this.HideLoading();
		this.Refresh();
	}
	private void HideLoading()
	{
		this.loadingAnim.SetActive(false);
	}
	private void OnAskFriendDataUpdated()
	{
		AskFriendData currentAskFriendData = GameFriendsManager.CurrentAskFriendData;
		Action<AskFriendData> action = delegate(AskFriendData afd)
		{
			this.HideLoading();
			this.askFriendData = afd;
			this.Refresh();
		};
		// If the current ask already belongs to this building, its data is used as is; otherwise
		// the help count is computed for pendedBuilding. Both paths end in the same action.
		if (this.pendedBuilding == currentAskFriendData.building)
		{
			action(currentAskFriendData);
		}
		else
		{
			IAsyncCallback<AskFriendData> asyncCallback = this.cbunch.Add<AskFriendData>(action, new Action(this.FailLoading));
			GameFriendsManager.helpFix_CalcHelpsRequired(this.pendedBuilding, new Action<AskFriendData>(asyncCallback.Succeed), new Action(asyncCallback.Fail));
		}
	}
	public tk2dTextMesh txtProgress;
	public GUIProgressBar progressBar;
	public tk2dTextMesh txtProgressInactive;
	public GUIProgressBar progressBarInactive;
	public SpriteButton btnAsk;
	public SpriteButton btnRemind;
	public SpriteButton btnAskLater;
	public tk2dTextMesh txtAskLater;
	public GameObject connectBlock;
	public SpriteButton btnFBLogin;
	public SpriteButton btnVKLogin;
	public tk2dTextMesh txtNoInternet;
	/// <summary>
	/// Building given to SetBuilding; Refresh, Ask and OnAskFriendDataUpdated all compare against
	/// it.
	/// </summary>
	private ITileBuilding pendedBuilding;
	/// <summary>
	/// Ask data for pendedBuilding, set only by OnAskFriendDataUpdated; Refresh and the progress
	/// bars read it.
	/// </summary>
	private AskFriendData askFriendData;
	private bool asked;
	private bool loadingFailed;
	/// <summary>
	/// Spinner shown while RecalcHelps loads; it is hidden on success or failure.
	/// </summary>
	private GameObject loadingAnim;
	private CancelableBunch cbunch;
	/// <summary>
	/// Spinner on the Ask button during ChangeBuilding's request.
	/// </summary>
	private MiniLoadingAnimation askMiniLoading;
}
