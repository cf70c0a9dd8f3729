/*
 * Drives the main in-game HUD: it shows and hides toolbars, resource bars and edit buttons as the
 * game switches between play, building and road modes, and keeps "new" count markers, action icons
 * and a connection warning up to date. Most state comes from the DataCore singleton and is pushed
 * into scene objects set in the inspector. Awake must run before anything else, since it caches
 * the coin and ecology bars from their child elements and the coin bar's padding, which the show
 * and hide methods use later. Event subscriptions are made in Start and OnEnable and removed in
 * OnDestroy and OnDisable. Static helpers let other code reach the controller through
 * SceneControl.Instance.mainUIController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using ALNOMEX;


public class UIController : MonoBehaviour, IMouseOver
{
	/// <summary>
	/// Elements hidden while an edit mode or cinema mode is active; ShowMainInterface skips those
	/// that the bottom hider has already hidden.
	/// </summary>
	public GUIAlign[] hideElementsAtEditMode;
	/// <summary>
	/// Elements toggled together by HideShowBottomInterface; IsChildOfBottomUI also checks objects
	/// against this list.
	/// </summary>
	public GUIAlign[] hideBottomElements;
	/// <summary>
	/// Distance the hide-bottom button moves down when the bottom UI is hidden and back up when it
	/// is shown again.
	/// </summary>
	public float hideBottomOffset;

	public GameObject btnHideBottom;
	public GameObject btnHideBottomIcon;
	public GameObject btnShowBottomIcon;

	public List<GameObject> gameParams;
	/// <summary>
	/// Z position of the first gameParams entry, saved in Start; HideGameParamsAboutShadow puts
	/// every entry back to this one value.
	/// </summary>
	float zSavedForGameParams;

	public FlipSpriteSwitch editButton;
	public FlipSpriteSwitch editRoadsButton;
	public FlipSpriteSwitch showGridButton;

	public GUIQuests guiQuestsScroll;
	public GUIBuffs guiBuffsScroll;

	public SpriteButton buildButton;

	public Transform btnStorageTransform;
	public Transform btnCollectionTransform;

	public Transform coinsBarCoinElement;
	public Transform rubiesBarRubieElement;
	public Transform happinessBarSmileElement;
	public Transform ecologyBarEcologyElement;
	public Transform expirienceBarExpElement;

	public GameObject bankAction;
	public GUIActionsIcons actionsIcons;

	public Animation animStorageIncome;
	public Animation animStorageValues;
	public ParticlesEffect peStorageIncomeEffect;
	public tk2dTextMesh lblStorageIncome;
	public Animation animCollectionsIncome;

	public GameObject settingsButton;
	public float hideBarsDelaySec = 2.0f;

	public GameObject blackUp;
	public GameObject blackDown;

	public GameObject snapshotPanel;
	public GameObject replayPanel;

	public XpControl xpControl;
	public HappinessControl indicatorHappiness;
	public tk2dTextMesh labelLevel;
	public tk2dTextMesh labelCoins;
	public tk2dTextMesh labelRubies;
	public tk2dTextMesh labelEcology;
	public tk2dTextMesh labelHoliday;
	bool bLandMarkMode = false;
	/// <summary>
	/// True while HideShowBuildings has hidden the buildings to show the landmark map.
	/// </summary>
	public bool isHidedBuildingsMode { get { return bLandMarkMode; } }

	GUIIconContract contractGUINotifier = null;
	GUIIconBankAction100 bankActionGUINotifier = null;
	GUIIconBankAction100 bankBonusGUINotifier = null;
	GUIIconMiniEvent miniEventGUINotifier = null;

	public GameObject ecoAlarm;

	public GameObject markerNewBuildings;
	public GameObject markerNewTechnologies;
	public GameObject markerNewHelp;
	public GameObject markerBuildsCount;
	public GameObject markerBadConnection;

	public Transform hintXPPosHelper;
	public Transform hintEcoPosHelper;
	public Transform hintHappyPosHelper;
	public Transform hintHolidayPosHelper;

	public MoneyPanel eventMoneyPanel;
	public GameObject eventMoneyPanelPlus;

	public MainUIItem gemsItem;
	public MainUIItem wofItem;
	public tk2dTextMesh textGemsAvailLvl;

	/// <summary>
	/// Territory indices checked by UpdateHideBottomButton; the hide-bottom button appears once any
	/// one of them is purchased.
	/// </summary>
	static List<int> bottomTerritories = new List<int>() { 21, 22, 23, 24, 26, 32 };

	/// <summary>
	/// Cached in Awake from the parent of the coin element and used by every show or hide call for
	/// the coin bar.
	/// </summary>
	GUIAlign coinBar;
	GUIAlign ecoBar;
	[HideInInspector]
	public bool ecoBarLocked = false;
	[HideInInspector]
	public bool coinBarLocked = false;

	[HideInInspector]
	int coinBarHPadding;

	/// <summary>
	/// Handles of the delayed-hide coroutines; ShowMainInterface treats a non-null handle as a
	/// pending hide and leaves that bar alone.
	/// </summary>
	Coroutine coinHide;
	Coroutine ecoHide;

	/// <summary>
	/// Set while a mini-event icon download is in flight, so repeated ShowMiniEvent(true) calls
	/// start only one download.
	/// </summary>
	bool _pendedShowMiniEvent;

	/// <summary>
	/// Collects the characters sent by hint hovers and, when they spell CMD_MAKE_EXCEPTION, calls
	/// MacroClass.MakeExceptionOnScreenOnOff. The buffer starts off (holding just OFF) and is armed
	/// by On, which the bank action and bank bonus methods call.
	/// </summary>
	private class DebugCommands
	{
		private StringBuilder curInput;
		private const string OFF = " ";
		private const string CMD_MAKE_EXCEPTION = "xxxeeexxxeee";

		public DebugCommands()
		{
			Off();
		}

		/// <summary>
		/// Ignored while off. Once armed, each char is appended; a full match fires the command and
		/// turns the buffer off again, while any other text leaves it armed and still holding what
		/// was typed.
		/// </summary>
		public void Input(char ch)
		{
			if (this.isOff)
			{
				return;
			}

			this.curInput.Append(ch);

			switch (this.curInput.ToString())
			{
				case CMD_MAKE_EXCEPTION:
					MacroClass.MakeExceptionOnScreenOnOff();
					break;

				default:
					return;
			}

			Off();
		}

		/// <summary>
		/// Off is marked by the buffer holding exactly the single OFF character, so an empty, armed
		/// buffer (length 0) is not off.
		/// </summary>
		private bool isOff { get { return (this.curInput.Length == OFF.Length) && (this.curInput[0] == OFF[0]); } }

		private void Off()
		{
			this.curInput = new StringBuilder(OFF);
		}

		public void On()
		{
			this.curInput.Length = 0;
		}
	}

	private DebugCommands debugCommands = new DebugCommands();

	/// <summary>
	/// Hides the edit buttons until a mode switch shows them, parks the two black bars at the top
	/// and bottom edges of the GUI camera view (camera y plus and minus orthographicSize), and
	/// starts the once-a-second connection check.
	/// </summary>
	private void Awake()
	{
		hidenBottom = false;

		editRoadsButton.gameObject.SetActive(false);
		showGridButton.gameObject.SetActive(false);
		editButton.gameObject.SetActive(false);

		if (textGemsAvailLvl != null)
		{
			textGemsAvailLvl.text = DataCore.Instance.gemsAvailLevel.ToString();
		}

		// These lookups need the coin and ecology elements to sit directly under their GUIAlign
		// bars; ShowMainInterface and the delayed hides depend on the cached values.
		coinBar = coinsBarCoinElement.parent.GetComponent<GUIAlign>();
		ecoBar = ecologyBarEcologyElement.parent.GetComponent<GUIAlign>();

		coinBarHPadding = coinBar.hPadding;


		if (markerNewHelp == null)
			markerNewHelp = GameObject.Find("MarkerNewHelp");

		blackUp.transform.position = new Vector3(SceneControl.Instance.guiCamera.transform.position.x, SceneControl.Instance.guiCamera.transform.position.y + SceneControl.Instance.guiCamera.orthographicSize, -10f);
		blackDown.transform.position = new Vector3(SceneControl.Instance.guiCamera.transform.position.x, SceneControl.Instance.guiCamera.transform.position.y - SceneControl.Instance.guiCamera.orthographicSize, -10f);
		blackUp.SetActive(false);
		blackDown.SetActive(false);

		bankAction.SetActive(false);

		snapshotPanel.SetActive(true);
		replayPanel.SetActive(false);

		eventMoneyPanel.gameObject.SetActive(false);
		eventMoneyPanelPlus.SetActive(false);

		markerBadConnection.SetActive(false);
		StartCoroutine(checkConnectionRoutine());
	}

	private void Start()
	{
		// Resets the bar labels to level 1 and zero amounts until real values are pushed in.
		Utilities.setText(labelLevel, 1);
		Utilities.setText(labelCoins, 0);
		Utilities.setText(labelRubies, 0);
		Utilities.setText(labelEcology, 0);

		Utilities.setText(labelHoliday, 0);
		eventMoneyPanel.label.SetText(0);

		if (gameParams.Count > 0)
		{
			zSavedForGameParams = gameParams[0].transform.position.z;
		}

		// A contract with SecondsLeft of zero or more still gets its progress icon.
		if (DataCore.Instance.Contract != null && DataCore.Instance.Contract.SecondsLeft >= 0)
		{
			ShowContractProgress();
		}

		ShowMiniEvent(DataCore.Instance.miniEvent.isActive);
		DataCore.Instance.miniEvent.DataChanged += miniEvent_DataChanged;
		DataCore.Instance.LevelUp += Instance_LevelUp;

		updateGemsItems();

		// WindowsController may not exist yet, so this polls every 0.1 seconds and returns false
		// to stop once it can subscribe to WindowClosed.
		Timer.WaitWhile(this, () =>
		{
			if (!WindowsController.isCreated)
			{
				return true;
			}
			WindowsController.Instance.WindowClosed += Instance_WindowClosed;
			return false;
		}, 0.1f);
	}

	/// <summary>
	/// DataCore may already be gone when the scene is torn down; the checks keep the unsubscribes
	/// from touching a missing instance.
	/// </summary>
	private void OnDestroy()
	{
		if (!DataCore.isDataCoreCreated())
			return;

		if (DataCore.Instance.miniEvent == null)
			return;

		DataCore.Instance.miniEvent.DataChanged -= miniEvent_DataChanged;
		DataCore.Instance.LevelUp -= Instance_LevelUp;
	}

	void miniEvent_DataChanged(MiniEvent miniEvent)
	{
		ShowMiniEvent(DataCore.Instance.miniEvent.isActive);
	}

	private void Instance_LevelUp()
	{
		ShowMiniEvent(DataCore.Instance.miniEvent.isActive);
	}

	/// <summary>
	/// Closing the friends window refreshes the help marker, and closing the achievements window
	/// refreshes the technologies marker, because either window can change those counts.
	/// </summary>
	void Instance_WindowClosed(GUIWindow win)
	{
		if (win is GUIWndSocialFriends)
		{
			UpdateHelpFixCounter();
		}
		if (win is GUIWndAchievements)
		{
			UpdateNewTechnologiesMarker();
		}
	}

	/// <summary>
	/// Subscriptions made here are mirrored in OnDisable so a disabled controller gets no counter,
	/// login or gems callbacks.
	/// </summary>
	void OnEnable()
	{
		ServerCounters.CounterChanged += ServerCounters_CounterChanged;
		Core.SocialManager.GetProvider<VkontakteProvider>().LoginStateChanged += UIController_LoginStateChanged;
		Core.SocialManager.GetProvider<FacebookProvider>().LoginStateChanged += UIController_LoginStateChanged;


		UpdateHelpFixCounter();

		if (DataCore.isDataCoreCreated())
		{
			DataCore.Instance.GemsAvailabilityUpdated += updateGemsItems;
		}
	}

	void OnDisable()
	{
		ServerCounters.CounterChanged -= ServerCounters_CounterChanged;
		Core.SocialManager.GetProvider<VkontakteProvider>().LoginStateChanged -= UIController_LoginStateChanged;
		Core.SocialManager.GetProvider<FacebookProvider>().LoginStateChanged -= UIController_LoginStateChanged;

		if (DataCore.isDataCoreCreated())
		{
			DataCore.Instance.GemsAvailabilityUpdated -= updateGemsItems;
		}
	}

	/// <summary>
	/// Exactly one of the gems shop item and the wheel item is shown, chosen by gemsOFF; the gems
	/// item is locked while gems are not available.
	/// </summary>
	void updateGemsItems()
	{
		if (gemsItem != null && wofItem != null)
		{
			gemsItem.gameObject.SetActive(!DataCore.Instance.gemsOFF);
			wofItem.gameObject.SetActive(DataCore.Instance.gemsOFF);
			gemsItem.locked = !DataCore.Instance.isGemsAvailable;
		}
	}

	/// <summary>
	/// Only counters that GameFriendsManager reports as friend-help counters cause a refresh of the
	/// help marker.
	/// </summary>
	void ServerCounters_CounterChanged(string name, int counter)
	{
		if (GameFriendsManager.IsFriendHelpCounter(name))
		{
			UpdateHelpFixCounter();
		}
	}

	void UIController_LoginStateChanged(SocialProvider sender)
	{
		UpdateHelpFixCounter();
	}

	public void ShowEcoAlarm(bool on)
	{
		ecoAlarm.SetActive(on);
	}

	/// <summary>
	/// The quest scroll is active only in PLAY, and the happiness indicator appears once the level
	/// reaches minBusinessBuildingLevel.
	/// </summary>
	public void OnSwitchgameState()
	{
		guiQuestsScroll.SetScrollActive((DataCore.Instance.currentMode == DataCore.Mode.PLAY));

		indicatorHappiness.gameObject.SetActive((DataCore.Instance.level >= DataCore.Instance.minBusinessBuildingLevel));

		if (DataCore.Instance.currentMode == DataCore.Mode.PLAY)
		{
			// show NEW markers for buildings at play mode
			CheckAndUpdateNewMarkers();
			Render.Getlayer_Buildings().RecalcHappiness();
		}
	}

	/// <summary>
	/// Toggle for the edit button: from PLAY it goes to EDIT_BUILD; from EDIT_ROADS it returns to
	/// PLAY and saves the scene state; from NONE it does nothing; from any other mode it returns to
	/// PLAY without saving.
	/// </summary>
	public void EnableDisableEditMode()
	{
		switch (DataCore.Instance.currentMode)
		{
			case DataCore.Mode.PLAY:
				ShowMainInterface(false, DataCore.Mode.EDIT_BUILD);
				editButton.state = true;
				GameState.switchTo(new GameStateEditBuild());
				break;
			case DataCore.Mode.EDIT_ROADS:
				ShowMainInterface(true, DataCore.Mode.PLAY);
				editButton.state = false;
				editRoadsButton.state = false;
				GameState.switchTo(new GameStatePlay());
				SceneControl.Instance.SaveState(null);
				break;

			case DataCore.Mode.NONE:
				break;

			default:
				ShowMainInterface(true, DataCore.Mode.PLAY);
				editButton.state = false;
				editRoadsButton.state = false;
				GameState.switchTo(new GameStatePlay());
				break;
		}
	}

	/// <summary>
	/// Flips between EDIT_BUILD and EDIT_ROADS only; the main edit button is hidden while roads are
	/// edited and an alert shows the road-building text.
	/// </summary>
	private void EnableDisableEditRoadsMode()
	{
		if (DataCore.Instance.currentMode == DataCore.Mode.EDIT_BUILD)
		{
			editRoadsButton.state = true;
			GameState.switchTo(new GameStateEditRoads());
			editButton.gameObject.SetActive(false);
			GUIAlertPanel.GUIAlert(Localize.Text("build_road"), false);
		}
		else if (DataCore.Instance.currentMode == DataCore.Mode.EDIT_ROADS)
		{
			editRoadsButton.state = false;
			GameState.switchTo(new GameStateEditBuild());
			editButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Counts new building keys, counting colored buildings and the "flag" group once per group and
	/// other buildings only when store-visible. Example: three new keys in one colored group plus
	/// one store-visible building without a group gives 2.
	/// </summary>
	int GetNewBuildingsCount()
	{
		int ret = 0;
		List<string> processedGroups = new List<string>();
		foreach (string key in DataCore.Instance.newBuildingsKeys)
		{
			BuildingData bdata = DataCore.Instance.buildData[key];
			if (bdata.Group != null && (bdata.Color != BuildingColorEnum.NONE || bdata.Group.Equals("flag")))
			{
				if (processedGroups.FindIndex(x => x == bdata.Group) < 0)
				{
					processedGroups.Add(bdata.Group);
					ret++;
				}
			}
			else if (bdata.IsStoreVisible())
			{
				ret++;
			}
		}

		return ret;
	}

	/// <summary>
	/// Works on a copy of the technologies dictionary so that dropping entries whose holiday fails
	/// HolidayEvent.FilterByName leaves DataCore's own dictionary unchanged.
	/// </summary>
	int GetNewTechCount()
	{
		int ret = 0;
		Dictionary<string, Technology> techList = new Dictionary<string, Technology>(DataCore.Instance.technologies);
		techList.RemoveAll((string name, Technology tec) => !HolidayEvent.FilterByName(DataCore.Instance.GetTechnologyProductData(tec.data.name).HolidayName));
		foreach (KeyValuePair<string, Technology> pair in techList)
		{
			if (pair.Value.isNew)
			{
				ret++;
			}
		}

		return ret;
	}

	/// <summary>
	/// Clears the container and, for a positive count, puts a fresh marker prefab (the phone
	/// variant on phones) at its origin showing the count; a count of zero or less leaves it empty.
	/// </summary>
	void UpdateNewMarker(GameObject container, int count)
	{
		foreach (Transform child in container.transform)
		{
			Destroy(child.gameObject);
		}
		if (count > 0)
		{
			GameObject go = Instantiate(CGResourceLoader.Load("GuiMarkerNew" + (Utilities.isDevicePhone() ? "_phone" : string.Empty))) as GameObject;
			go.transform.parent = container.transform;
			go.transform.localPosition = Vector3.zero;
			GUINewMarker marker = go.GetComponent<GUINewMarker>();
			marker.SetData(count.ToString());
		}
	}

	/// <summary>
	/// Skipped while the game is loading. The count comes back through a callback, and the !this
	/// check drops it if this component was destroyed in the meantime.
	/// </summary>
	public void UpdateHelpFixCounter()
	{
		if (AquapolisGameRules.isLoading)
		{
			return;
		}
		GameFriendsManager.GetFriendsHelpCount(count =>
		{
			if (!this)
			{
				return;
			}
			UpdateNewMarker(markerNewHelp, count);
		});
	}

	void UpdateNewTechnologiesMarker()
	{
		UpdateNewMarker(markerNewTechnologies, GetNewTechCount());
	}

	void UpdateNewBuildingsMarker()
	{
		UpdateNewMarker(markerNewBuildings, GetNewBuildingsCount());
	}

	/// <summary>
	/// Unlike the other markers, this count is read straight from
	/// DataCore.CountNewBuildingsInStorage.
	/// </summary>
	public void UpdateBuildingsCounter()
	{
		UpdateNewMarker(markerBuildsCount, DataCore.Instance.CountNewBuildingsInStorage);
	}

	public void CheckAndUpdateNewMarkers()
	{
		UpdateNewBuildingsMarker();
		UpdateNewTechnologiesMarker();
		UpdateHelpFixCounter();
	}


	/// <summary>
	/// Entering cinema mode hides the edit buttons and bars and slides the black bars 15% of the
	/// half-height inward over 2.5 seconds (with orthographicSize 10, from 10 to 8.5 units off
	/// center). Leaving slides them back and deactivates them after the same 2.5 seconds.
	/// </summary>
	public void CinemaMode(bool enabled)
	{
		float time = 2.5f;
		editRoadsButton.gameObject.SetActive(!enabled);
		showGridButton.gameObject.SetActive(!enabled);
		editButton.transform.parent.gameObject.SetActive(!enabled);

		if (enabled)
		{
			blackUp.SetActive(true);
			blackDown.SetActive(true);
			ecoBar.HideElement();
			coinBar.HideElement();
			iTween.MoveTo(blackUp, iTween.Hash("position", new Vector3(SceneControl.Instance.guiCamera.transform.position.x, SceneControl.Instance.guiCamera.transform.position.y + SceneControl.Instance.guiCamera.orthographicSize * 0.85f, -10), "time", time));
			iTween.MoveTo(blackDown, iTween.Hash("position", new Vector3(SceneControl.Instance.guiCamera.transform.position.x, SceneControl.Instance.guiCamera.transform.position.y - SceneControl.Instance.guiCamera.orthographicSize * 0.85f, -10), "time", time));
		}
		else
		{
			ecoBar.ShowElement();
			coinBar.ShowElement();
			iTween.MoveTo(blackUp, iTween.Hash("position", new Vector3(SceneControl.Instance.guiCamera.transform.position.x, SceneControl.Instance.guiCamera.transform.position.y + SceneControl.Instance.guiCamera.orthographicSize, -10), "time", time));
			iTween.MoveTo(blackDown, iTween.Hash("position", new Vector3(SceneControl.Instance.guiCamera.transform.position.x, SceneControl.Instance.guiCamera.transform.position.y - SceneControl.Instance.guiCamera.orthographicSize, -10), "time", time));
			Timer.Delay(time, () =>
			{
				blackUp.SetActive(false);
				blackDown.SetActive(false);
			});
		}

		foreach (GUIAlign elementAtEditMode in hideElementsAtEditMode)
		{
			if (enabled)
			{
				elementAtEditMode.HideElement();
			}
			else
			{
				elementAtEditMode.ShowElement();
			}
		}
	}

	public bool hidenBottom
	{
		get;
		private set;
	}

	/// <summary>
	/// Shows the hide-bottom button once any territory listed in bottomTerritories is purchased;
	/// otherwise it stays hidden.
	/// </summary>
	public void UpdateHideBottomButton()
	{
		bool showed = false;
		foreach (int idx in bottomTerritories)
		{
			if (DataCore.Instance.territories[idx].purchased)
			{
				showed = true;
				break;
			}
		}
		btnHideBottom.SetActive(showed);
	}

	void HideShowBottomInterface()
	{
		HideShowBottomInterface(!hidenBottom);
	}

	/// <summary>
	/// Does nothing when the requested state already holds, so the button is never moved twice in
	/// one direction; otherwise it hides or shows each bottom element, slides the button by
	/// hideBottomOffset over 0.25 seconds and swaps its icons.
	/// </summary>
	public void HideShowBottomInterface(bool hide)
	{
		if (hidenBottom == hide)
		{
			return;
		}
		hidenBottom = hide;
		foreach (GUIAlign element in hideBottomElements)
		{
			if (hide)
			{
				element.HideElement();
			}
			else
			{
				element.ShowElement();
			}
		}
		iTween.MoveBy(btnHideBottom, iTween.Hash("amount", new Vector3(0, hide ? -hideBottomOffset : hideBottomOffset, 0), "time", 0.25f, "easetype", "linear"));
		btnHideBottomIcon.SetActive(!hide);
		btnShowBottomIcon.SetActive(hide);
	}

	/// <summary>
	/// Transform.IsChildOf also returns true for the element itself, so the bottom elements count
	/// as their own children.
	/// </summary>
	public bool IsChildOfBottomUI(GameObject obj)
	{
		foreach (GUIAlign element in hideBottomElements)
		{
			if (obj.transform.IsChildOf(element.transform))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows the edit buttons (the main edit button only outside NEW_BUILD), then sets the coin and
	/// ecology bars unless they are locked. The coin bar is fully shown in PLAY and shrunk and
	/// hidden when show is false in other modes; the ecology bar simply follows show.
	/// </summary>
	public void ShowMainInterface(bool show, DataCore.Mode forMode)
	{
		editRoadsButton.gameObject.SetActive(true);
		showGridButton.gameObject.SetActive(true);
		switch (forMode)
		{
			case DataCore.Mode.NEW_BUILD:
				editButton.gameObject.SetActive(false);
				break;
			default:
				editButton.gameObject.SetActive(true);
				break;
		}


		if (!coinBarLocked)
		{
			if (forMode == DataCore.Mode.PLAY)
			{
				coinBar.HPadding = coinBarHPadding;
				if (coinHide != null)
				{
					StopCoroutine(coinHide);
					coinBarLocked = false;
				}
				coinBar.ShowElement();
			}
			else if (!show)
			{
				coinBar.HPadding = 30;
				coinBar.HideElement();
			}
		}

		if (!ecoBarLocked)
		{
			if (show)
			{
				if (ecoHide != null)
				{
					StopCoroutine(ecoHide);
				}
				ecoBar.ShowElement();
			}
			else
			{
				ecoBar.HideElement();
			}
		}

		editButton.transform.parent.gameObject.SetActive(true);

		// When hiding, a coin or ecology bar with a pending delayed hide is skipped so its
		// coroutine finishes the job; the roads element is active only outside NEW_BUILD and PLAY.
		foreach (GUIAlign element in hideElementsAtEditMode)
		{
			if (hidenBottom && hideBottomElements.Contains(element))
			{
				// do not change state, because it was hidden by bottomhider.
				continue;
			}
			if (show)
			{
				if (!element.gameObject.activeInHierarchy)
				{
					element.gameObject.SetActive(true);
				}
				element.ShowElement();
			}
			else
			{
				if ((element == coinBar && coinHide != null) || (element == ecoBar && ecoHide != null))
				{
					continue;
				}

				element.HideElement();
			}

			if (element.gameObject.name == "BottomRight3_roads")
			{
				element.gameObject.SetActive(forMode != DataCore.Mode.NEW_BUILD && forMode != DataCore.Mode.PLAY);
			}
		}
	}

	/// <summary>
	/// Setting true in any mode but PLAY restarts the delayed hide; setting false cancels it and
	/// shows the bar at once. EcoBarHiden below works the same way for the ecology bar.
	/// </summary>
	public bool CoinBarHiden
	{
		set
		{
			if (value)
			{
				if (DataCore.Instance.currentMode == DataCore.Mode.PLAY)
				{
					return;
				}

				if (coinHide != null)
				{
					StopCoroutine(coinHide);
				}
				coinHide = StartCoroutine(CoinHide());
			}
			else
			{
				if (coinHide != null)
				{
					StopCoroutine(coinHide);
				}
				coinBar.ShowElement();
			}
		}
	}

	public bool EcoBarHiden
	{
		set
		{
			if (value)
			{
				if (DataCore.Instance.currentMode == DataCore.Mode.PLAY)
				{
					return;
				}

				if (ecoHide != null)
				{
					StopCoroutine(ecoHide);
				}
				ecoHide = StartCoroutine(EcoHide());
			}
			else
			{
				if (ecoHide != null)
				{
					StopCoroutine(ecoHide);
				}
				ecoBar.ShowElement();
			}
		}
	}

	/// <summary>
	/// Waits hideBarsDelaySec (2 seconds by default) and hides the bar only if the mode is still
	/// neither PLAY nor NONE, so switching back to PLAY during the wait keeps it visible.
	/// </summary>
	IEnumerator CoinHide()
	{
		yield return new WaitForSeconds(hideBarsDelaySec);
		if (DataCore.Instance.currentMode != DataCore.Mode.PLAY && DataCore.Instance.currentMode != DataCore.Mode.NONE)
		{
			coinBar.HideElement();
		}
	}

	IEnumerator EcoHide()
	{
		yield return new WaitForSeconds(hideBarsDelaySec);
		if (DataCore.Instance.currentMode != DataCore.Mode.PLAY && DataCore.Instance.currentMode != DataCore.Mode.NONE)
		{
			ecoBar.HideElement();
		}
	}

	public void ShowHideAllButtonsOnEditBuilding(bool on)
	{
		editButton.gameObject.SetActive(on);
		editRoadsButton.gameObject.SetActive(on);
	}

	public void OnMouseOver(string param)
	{
		ShowHint(param);
	}

	public void OnMouseOut(string param)
	{
		GUIHint.HideHint();
	}

	/// <summary>
	/// Hints work only in PLAY mode. The xp and eco cases also send 'x' and 'e' to debugCommands,
	/// which builds up its command sequence from these hovers.
	/// </summary>
	void ShowHint(string hintType)
	{
		if (DataCore.Instance.currentMode != DataCore.Mode.PLAY)
		{
			return;
		}

		switch (hintType)
		{
			case "xp":
				debugCommands.Input('x');
				string text = Localize.Text("to next level");
				// The localized text uses [x0] for XP earned on this level and [x1] for XP needed;
				// with 120 earned of 300 needed, "[x0]/[x1]" becomes "120/300".
				text = text.Replace("[x0]", DataCore.Instance.questManager.gameProgress.xpEarnedOnCurrentLevel.ToString());
				text = text.Replace("[x1]", DataCore.Instance.questManager.gameProgress.xpForCompleteCurrentLevel.ToString());
				GUIHint.ShowHint(labelLevel.gameObject, hintXPPosHelper.position, text);
				break;

			case "eco":
				debugCommands.Input('e');
				GUIHint.ShowHint(labelEcology.gameObject, hintEcoPosHelper.position, DataCore.Instance.isLowEcology ? Localize.Text("ECOLOGYLVL_LOW") : Localize.Text("ECOLOGYLVL_NORMAL"));
				break;

			case "happiness":
				// show happy baloons over all houses
				foreach (TileBuilding house in Render.Getlayer_Buildings().FindTiles<TileBuilding>(x => x.BuildType == BuildingTypeEnum.RESIDENCE))
				{
					house.StartBaloonEffect(BaloonTypeEnum.Happiness, 0.0f, 5.0f);
				}

				// At happiness 50 or less the hint gets a button that opens the store at the
				// costliest business, by game money, that is allowed at this level and has no
				// real-money cost; because of >=, a later business with an equal price replaces an
				// earlier one.
				if (DataCore.Instance.happiness > 50)
				{
					GUIHint.ShowHint(indicatorHappiness.lblValue.gameObject, hintHappyPosHelper.position, Localize.Text(indicatorHappiness.LocalizeHint()));
				}
				else
				{
					GUIHint.ShowHint(indicatorHappiness.lblValue.gameObject, hintHappyPosHelper.position, Localize.Text(indicatorHappiness.LocalizeHint()), () =>
					{
						// select a business available in game - the most expensive one here.
						BuildingData mostExpensive = null;
						foreach (var business in DataCore.Instance.buildData.Values.Where(b => b.BuildType == BuildingTypeEnum.BUSINESS && b.AllowedByLevel && b.CostRealMoney == 0))
						{
							if (mostExpensive == null || business.CostGameMoney >= mostExpensive.CostGameMoney)
							{
								mostExpensive = business;
							}
						}
						// If no business building matches, mostExpensive stays null here.
						WindowsController.EnqueueWindow(Prefabs.WindowStore, mostExpensive.Name);
					}, Localize.Text("to_store"));
				}
				break;

			case "holiday":
				// With free holiday currency a tip is shown; otherwise hovering opens the bank on
				// its holiday section.
				if (HolidayEvent.isFreeCurrency)
				{
					GUIHint.ShowHint(labelHoliday.gameObject, hintHolidayPosHelper.position, Localize.Text("holiday_money_tip"));
				}
				else
				{
					SceneControl.Instance.ShowBank("holiday");
				}
				break;

			default:
				break;
		}
	}

	public static bool IsHidedBuildingsMode()
	{
		return SceneControl.Instance.mainUIController.isHidedBuildingsMode;
	}


	/// <summary>
	/// Ignored until post-loading has finished. Hidden buildings are every tile that is not a car,
	/// human or service, plus accessible quest buildings that AqBuildingsManager allows to hide;
	/// the selected tile stays visible, and selection switches to the base style while buildings
	/// are hidden.
	/// </summary>
	public void HideShowBuildings()
	{
		if (AquapolisGameRules.waitForPostLoadingFinished)
		{
			return;
		}

		bLandMarkMode = !bLandMarkMode;
		showGridButton.state = bLandMarkMode;

		TileLayerBuildings buildingsLayer = Render.Getlayer_Buildings();

		IEnumerable<ITileBuilding> buildings = buildingsLayer.FindTiles<ITileBuilding>(
			tile =>
			{
				bool canHide = tile.BuildType != BuildingTypeEnum.CAR && tile.BuildType != BuildingTypeEnum.HUMAN && tile.BuildType != BuildingTypeEnum.SERVICE;
				canHide |= tile.IsQuestBuildingAndAccessible && AqBuildingsManager.Instance.CanHideBuild(tile.Name);
				return canHide;
			}
		);

		if (bLandMarkMode)
		{
			buildingsLayer.TileSelectionMode = TileLayer.ETileSelectionMode.TSM_Base;
			Render.Getlayer_Ground().showLandMarksMap();
			foreach (ITileBuilding b in buildings)
			{
				if (b != buildingsLayer.SelectedTile)
				{
					b.Visible = false;
				}
			}
		}
		else
		{
			buildingsLayer.TileSelectionMode = TileLayer.ETileSelectionMode.TSM_Outline;
			Render.Getlayer_Ground().hideLandMarksMap();
			foreach (ITileBuilding b in buildings)
			{
				b.Visible = true;
			}
		}

		Render.Instance.UpdateBuildingHints();
	}

	/// <summary>
	/// On non-phone devices, puts every game-param object at 0.01 less than the shadow surface's z;
	/// HideGameParamsAboutShadow restores the z saved in Start.
	/// </summary>
	public void ShowGameParamsAboutShadow()
	{
		if (gameParams.Count > 0)
		{
			if (!Utilities.isDevicePhone())
			{
				foreach (GameObject curGameObj in gameParams)
				{
					curGameObj.transform.position = new Vector3(curGameObj.transform.position.x, curGameObj.transform.position.y, SceneControl.Instance.shadowSurface.transform.position.z - 0.01f);
				}
			}
		}
	}

	public void HideGameParamsAboutShadow()
	{
		if (gameParams.Count > 0)
		{
			if (!Utilities.isDevicePhone())
			{
				foreach (GameObject curGameObj in gameParams)
				{
					curGameObj.transform.position = new Vector3(curGameObj.transform.position.x, curGameObj.transform.position.y, zSavedForGameParams);
				}
			}
		}
	}

	public void ShowContractProgress()
	{
		contractGUINotifier = actionsIcons.AddItemWithName("GUIIconContract").GetComponent<GUIIconContract>();
	}

	public void HideContractProgress()
	{
		if (contractGUINotifier != null)
		{
			actionsIcons.RemoveIcon(contractGUINotifier.gameObject);
		}
	}

	/// <summary>
	/// Also arms debugCommands. The icon is created only when no notifier is held, so repeated true
	/// calls add one icon; the bankAction object is shared with ShowHideBankBonus.
	/// </summary>
	public void ShowHideBankAction(bool on)
	{
		debugCommands.On();

		bankAction.SetActive(on);
		if (on)
		{
			if (bankActionGUINotifier == null)
			{
				bankActionGUINotifier = actionsIcons.AddItemWithName("iconActionBank100").GetComponent<GUIIconBankAction100>();
				bankActionGUINotifier.SetAmulet();
			}
		}
		else
		{
			if (bankActionGUINotifier != null)
			{
				actionsIcons.RemoveIcon(bankActionGUINotifier.gameObject);
			}
		}
	}

	public void ShowHideBankBonus(bool on, float value)
	{
		debugCommands.On();

		bankAction.SetActive(on);
		if (on)
		{
			if (bankBonusGUINotifier == null)
			{
				bankBonusGUINotifier = actionsIcons.AddItemWithName("iconActionBank100").GetComponent<GUIIconBankAction100>();
				bankBonusGUINotifier.SetBonus(value);
			}
		}
		else
		{
			if (bankBonusGUINotifier != null)
			{
				actionsIcons.RemoveIcon(bankBonusGUINotifier.gameObject);
			}
		}
	}

	/// <summary>
	/// Adding the icon waits for its texture to download. The callback returns at once if the
	/// pending flag was cleared, and it clears the flag itself, so after a failed download, which
	/// is logged and adds nothing, a later call can try again.
	/// </summary>
	public void ShowMiniEvent(bool on)
	{
		if (on)
		{
			if (miniEventGUINotifier == null)
			{
				if (_pendedShowMiniEvent)
				{
					return;
				}
				_pendedShowMiniEvent = true;
				GUIWndPackStoreSlot.DownloadIcon(DataCore.Instance.miniEvent, this, (Texture2D texture) =>
				{
					if (!_pendedShowMiniEvent)
					{
						return;
					}
					_pendedShowMiniEvent = false;

					if (texture == null)
					{
						LogMonitor.ReportError("PackIcon image download FAILED. !!! PackStore Button was not shown !!!");
						return;
					}

					miniEventGUINotifier = actionsIcons.AddItemWithName("GUICardPackShop").GetComponent<GUIIconMiniEvent>();
					miniEventGUINotifier.SetIcon(texture);
				});
			}
		}
		else
		{
			if (miniEventGUINotifier != null)
			{
				actionsIcons.RemoveIcon(miniEventGUINotifier.gameObject);
				miniEventGUINotifier = null;
			}
		}
	}

	/// <summary>
	/// The storage label reads as used cells, a slash, then available cells, for example "12 / 40".
	/// </summary>
	public void AnimStorage()
	{
		Utilities.setText(lblStorageIncome, DataCore.Instance.StorageCellsInUse() + " / " + DataCore.Instance.availibleStorageCells);
		if (peStorageIncomeEffect != null)
		{
			peStorageIncomeEffect.PlayEffect();
		}
		if (animStorageIncome != null)
		{
			animStorageIncome.Play();
		}
		if (animStorageValues != null)
		{
			animStorageValues.Play();
		}
	}

	public void AnimCollection()
	{
		if (animCollectionsIncome != null)
		{
			animCollectionsIncome.Play();
		}
		if (peStorageIncomeEffect != null)
		{
			peStorageIncomeEffect.PlayEffect();
		}
	}

	/// <summary>
	/// Coin, ruby and holiday effects target the icon of a money panel from WindowsController when
	/// one is returned, and fall back to the main HUD element otherwise. Product refreshes the
	/// storage label and then runs the tool case; tool, gem and building restart the collection
	/// animation and return early, and custom does nothing.
	/// </summary>
	public void ResourceIncomeEffect(ResourceFlyEffect.ResourceType type)
	{
		Transform targetEffectPlace = null;

		MoneyPanel panel= null;

		switch (type)
		{
		case ResourceFlyEffect.ResourceType.coin:
			panel = WindowsController.Instance.GetMoneyPanel(MoneyType.COINS);
			targetEffectPlace = panel != null ? panel.icon : coinsBarCoinElement;
			break;
		case ResourceFlyEffect.ResourceType.rubie:
			panel = WindowsController.Instance.GetMoneyPanel(MoneyType.RUBIES);
			targetEffectPlace = panel != null ? panel.icon : rubiesBarRubieElement;
			break;
		case ResourceFlyEffect.ResourceType.holiday:
			panel = WindowsController.Instance.GetMoneyPanel(MoneyType.HOLIDAY);
			targetEffectPlace = panel != null ? panel.icon : eventMoneyPanel.icon;
			break;
		case ResourceFlyEffect.ResourceType.happines:
			targetEffectPlace = happinessBarSmileElement;
			break;
		case ResourceFlyEffect.ResourceType.expirience:
			targetEffectPlace = expirienceBarExpElement;
			break;
		case ResourceFlyEffect.ResourceType.ecology:
			targetEffectPlace = ecologyBarEcologyElement;
			break;
		case ResourceFlyEffect.ResourceType.product:
			Utilities.setText(lblStorageIncome, DataCore.Instance.StorageCellsInUse() + " / " + DataCore.Instance.availibleStorageCells);
			if (animStorageValues != null)
			{
				animStorageValues.Play();
			}
			goto case ResourceFlyEffect.ResourceType.tool;
		case ResourceFlyEffect.ResourceType.tool:
		case ResourceFlyEffect.ResourceType.gem:
		case ResourceFlyEffect.ResourceType.building:
			if (animCollectionsIncome != null)
			{
				animCollectionsIncome.Stop();
				animCollectionsIncome.Play();
			}
			if (peStorageIncomeEffect != null)
			{
				peStorageIncomeEffect.PlayEffect();
			}
			return;
		case ResourceFlyEffect.ResourceType.custom:
			return;
		}

		// Plays every particle effect under the target's parent, including inactive ones, and
		// restarts its animations from the beginning.
		if (targetEffectPlace != null)
		{
			foreach (ParticlesEffect e in targetEffectPlace.parent.GetComponentsInChildren<ParticlesEffect>(true))
			{
				e.PlayEffect();
			}
			foreach (Animation a in targetEffectPlace.parent.GetComponentsInChildren<Animation>())
			{
				a.Stop();
				a.Play();
			}
		}
	}

	public void SetGemShopButtonEffect(bool on)
	{
		gemsItem.effectOn = on;
	}

	public void SetWOFReadyEffect(bool ready)
	{
		wofItem.effectOn = ready;
	}

	/// <summary>
	/// These static helpers all go through SceneControl.Instance.mainUIController, so they need the
	/// scene controller and this component to exist.
	/// </summary>
	public static GameObject AddActionIconWithName(string name)
	{
		return SceneControl.Instance.mainUIController.actionsIcons.AddItemWithName(name);
	}

	public static GameObject AddActionIcon(GameObject ico)
	{
		return SceneControl.Instance.mainUIController.actionsIcons.AddItem(ico);
	}

	public static void RemoveActionIcon(GameObject go)
	{
		if (SceneControl.Instance != null)
		{
			SceneControl.Instance.mainUIController.actionsIcons.RemoveIcon(go);
		}
	}

	/// <summary>
	/// Any exception while reaching the controller, such as a missing scene instance, results in
	/// null instead of a throw.
	/// </summary>
	public static GUIActionsIcons GetActionsIcons()
	{
		try
		{
			return SceneControl.Instance.mainUIController.actionsIcons;
		}
		catch
		{
			return null;
		}
	}

	public static Vector3 GetCollectionBtnPos()
	{
		return SceneControl.Instance.mainUIController.btnCollectionTransform.position;
	}

	public static Vector3 GetStorageBtnPos()
	{
		return SceneControl.Instance.mainUIController.btnStorageTransform.position;
	}

	public static Vector3 GetCoinsLblPos()
	{
		return SceneControl.Instance.mainUIController.labelCoins.transform.position;
	}

	public static Vector3 GetRubiesLblPos()
	{
		return SceneControl.Instance.mainUIController.labelRubies.transform.position;
	}

	public static GameObject GetStorageBtn()
	{
		return SceneControl.Instance.mainUIController.btnStorageTransform.gameObject;
	}

	/// <summary>
	/// Every second the marker shows when the device reports no internet reachability or
	/// BackEndRequest.IsLongWait is true. The loop ends once this component or the marker is
	/// destroyed, which Unity's null comparison detects.
	/// </summary>
	private IEnumerator checkConnectionRoutine()
	{
		bool last_bad = false;
		while (this!=null && markerBadConnection!=null) // "Destroyed" UI struct to object != null
		{
			yield return new WaitForSeconds(1.0f);

			bool internetIsReachable = !(Application.internetReachability == NetworkReachability.NotReachable);
			bool bad = !internetIsReachable || BackEndRequest.IsLongWait;
			markerBadConnection.SetActive(bad);
		}
		GC.KeepAlive(last_bad);
	}
}
