/*
 * Runs the wheel-of-fortune window from opening to prize. Start calls SetData, which requests the
 * user profile and then GetWheelContent. A profile carrying wheel JSON means a free spin whose
 * sectors and winning sector are already known; otherwise the sectors come from a
 * wheelFortune.content request. BuildWheel creates the ten sector views once and fills them
 * through a staggered coroutine. A spin moves to ACCELERATION, then to ROTATING once the wheel
 * reports ROTATE, and Update stops it on targetSector after two seconds; the wheel's STOPPED event
 * opens the prize window, whose callback reloads the wheel. Every windowMode assignment refreshes
 * the controls through UpdateWindow.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using ALNOMEX;

public class GUIWndWOF : GUIWindow
{
	public GameObject sectorInstance;
	
	public GameObject btnStartFree;
	public GameObject btnStop;
	public GameObject btnStart;
	public GameObject btnBG;
    public GameObject btnAcceleration;
	public GameObject btnDeceleration;
	
	public GameObject wheelSectors;
	public GUIWOFRotateController wheel;
    public GameObject noRotationsPopUpHint;

    public tk2dTextMesh lblRotationsCount;
    public GUIWOFBankPanel bankPanel;

	public Animation sideAnimation;
	
	public ParticleSystem blowParticles;

    public GameObject goWheel;
    public GameObject goWheel2Hide;

    /// <summary>
    /// Built once in BuildWheel; entry i is the view drawn at 36*i degrees and shows sector i's
    /// data.
    /// </summary>
    private List<GUIWOFSector> sectors;

	// DATA
	private iWOFSectorData[] mSectorsData;
    /// <summary>
    /// Parsed wheel content; the stop handler reads the prize from it at targetSector.
    /// </summary>
    private iWOFSectorData[] wheelSectorsData;
    public const int NUM_SECTORS = 10;

	private int mServerTargetSector = 7;
	/// <summary>
	/// A non-negative DEBUG_FORCE_SECOTOR overrides the server's choice on read, while writes
	/// always go to mServerTargetSector.
	/// </summary>
	private int targetSector
    {
        get { return DEBUG_FORCE_SECOTOR >= 0 ? DEBUG_FORCE_SECOTOR : mServerTargetSector; }
		set { mServerTargetSector = value; }
	}
	
	/// <summary>
	/// Seconds spent in ROTATING; StartWheelFree resets it when a spin starts.
	/// </summary>
	private float rotationTime = 0;
	private const float MAX_ROTATION_TIME = 2f;

	private enum eWOFMode : int
	{
        LOADING_WHEEL,
		IDLE,
        IDLE_FREE,
		LOADING_SECTOR,
		ROTATING,
		STOPPED,
		DECELERATION, // Режим замедления колеса
		ACCELERATION, // Режим ускорения колеса
	};

    public const string WOF_TILE_NAME = "quest_house23";	

	public const int WOF_START_LEVEL = 5;
	
	private bool freeRotation = false;
	private bool closeWindowAfterGetPrizes = false;

	public static int DEBUG_FORCE_SECOTOR = -1;

	/// <summary>
	/// Backing field; assign through windowMode so the controls are refreshed.
	/// </summary>
	private eWOFMode _windowMode;
	private eWOFMode windowMode
	{
		get { return _windowMode; }
		set { _windowMode = value; UpdateWindow();} 
	}

    private bool mStartPressed;
    /// <summary>
    /// Setting this also sets closingProhibited, so the window's closing guard is on from the
    /// moment a spin is requested until the prize flow clears it.
    /// </summary>
    private bool startPressed
    {
        get
        {
            return mStartPressed;
        }
        set
        {
            mStartPressed = value;
            closingProhibited = value;
        }
    }
	
	public static void ShowWindow()
	{
		showWindow();
    }

    /// <summary>
    /// Decides what opening the wheel building does. Below WOF_START_LEVEL it shows the building's
    /// quest info. A broken building leads to the l5q7 quest tasks, the broken-building window or
    /// friend help. A working building leads to the l5q8 quest tasks, an offline error, or finally
    /// queues this window.
    /// </summary>
    static void showWindow()
    {
        AudioManager.PlaySound(AudioManager.SoundID.BUTTON_CLICK);

		TileBuilding building = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(
			t => t.Name == WOF_TILE_NAME);

		if (DataCore.Instance.level < WOF_START_LEVEL)
		{
			building.ShowQuestBuildingInfo();
		}
		else
		{
			if (building.ActiveBreakdown != null)
			{
                var quest = DataCore.questCore.quests.Find(p => p.name == "l5q7");
                if (quest != null && quest.state == QuestManager.eState.NEW)
                {
                    quest.ShowTasksWindow();
                    return;
                }

				if (UserProfile.BreakdownEnabled)
				{
                    WindowsController.EnqueueWindow(Prefabs.WndBuildingBroken,
                        new GUIWndBuildParam() { tile = building });
				}
				else
				{
                    // When the current ask-friend data is for another building, a help-fix request
                    // is sent under a loading overlay and the friends window opens on success;
                    // otherwise the friends window opens directly.
                    ITileBuilding currentDataBuilding = GameFriendsManager.CurrentAskFriendData.building;
                    if (currentDataBuilding != building)
                    {
                        WindowsController.ShowLoading(true);
                        //Interactive tutorial
                        SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.AskHelpPressed);

                        AskFriendData data = GameFriendsManager.CurrentAskFriendData;
                        GameFriendsManager.helpFix_Request(data.calculationId, data.building, (afd) =>
                        {
                            WindowsController.ShowLoading(false);
                            WindowsController.EnqueueWindow(Prefabs.wndSocialFriends);
                        }, () =>
                        {
                            WindowsController.ShowLoading(false);
                        }, true);
                    }
                    else 
                    {
                        WindowsController.EnqueueWindow(Prefabs.wndSocialFriends);
                    }
				}
			}
			else
			{
				var quest = DataCore.questCore.quests.Find(p => p.name == "l5q8");
				if (quest != null && quest.state == QuestManager.eState.NEW)
				{
					quest.ShowTasksWindow();
					return;
				}
				
                // No network or server maintenance stops the window from opening, since it loads
                // all its data from the back end.
                if (Application.internetReachability == NetworkReachability.NotReachable ||
			    NetworkService.isServerMaintenance)
                {
                    GUIErrorPopup.ShowLoadingError();
                    return;
                }
                
                WindowsController.EnqueueWindow(Prefabs.wndWOF);
			}
		}
	}
    
    protected override void Awake()
    {
        base.Awake();
        // The wheel stays hidden until BuildWheel has its sectors.
        goWheel2Hide.SetActive(false);
    }

	protected override void Start () 
	{
        base.Start();
		// Subscribes before loading starts so the wheel's STOPPED event reaches OnWheelChngedMode;
		// the loading overlay is given JustClose.
		wheel.OnChangeMode += OnWheelChngedMode;

        WindowsController.ShowLoading(true, JustClose);
        SetData();

		if (dataCore.questManager.quests.Exists(x => x.name == "l5q8"))
		{
			//Interactive tutorial
			SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.WndWOFOpened);
		}
	}

	/// <summary>
	/// Snaps the side panel to shown or hidden without animating: the clip is set to its end (on)
	/// or start (off) at speed 0 and played, so only that frame is applied. Errors are logged, not
	/// thrown.
	/// </summary>
	private void BankPanelOn(bool on)
	{
        try
        {
            string animName = Utilities.isDevicePhone() ? "WOFActive_phone" : "WOFActive";
            AnimationState state = sideAnimation[animName];
            state.time = on ? state.length : 0;
            state.speed = 0.0f;
            bankPanel.gameObject.SetActive(on);
            sideAnimation.Play(animName);
        }
        catch(System.Exception e)
        {
            ExceptionLogger.Log(e);   
        }
	}

    /// <summary>
    /// Animates the side panel: forward runs the clip from 0 to its end, backward runs it from its
    /// end in reverse; the panel object is activated either way.
    /// </summary>
    private void BankPanelShowAnim(bool forward = true)
	{
        string animName = Utilities.isDevicePhone() ? "WOFActive_phone" : "WOFActive";
        AnimationState state = sideAnimation[animName];
        state.time = forward ? 0 : state.length;
        state.speed = forward ? 1 : -1;
        bankPanel.gameObject.SetActive(true);
        sideAnimation.Play(animName);
	}

    /// <summary>
    /// Full reload: the mode goes back to LOADING_WHEEL, the wheel is reset, and the profile and
    /// content requests end in BuildWheel. It also runs after each prize.
    /// </summary>
    private void SetData()
    {      
        windowMode = eWOFMode.LOADING_WHEEL;
        wheel.Reset();

        GetUserProfile(GetWheelContent);
        
        UpdateWindow();
    }

	/// <summary>
	/// Sets the clip to its last frame with speed -1 so the next play runs backwards; it does not
	/// start playback itself.
	/// </summary>
	public void ReverseWheel(Animation anim)
	{
        anim[anim.clip.name].time = anim[anim.clip.name].length;
		anim[anim.clip.name].speed = -1;
	}

	/// <summary>
	/// A paid spin needs at least one rotation in the bank, and startPressed blocks repeat presses.
	/// With no rotations it plays an error sound, shows the hint and moves goWheel2Hide to z 1;
	/// UpdateWindow undoes this once rotations are back.
	/// </summary>
	private void StartWheel()
	{
        if (bankPanel.rotationsCount > 0)
        {
            if (!startPressed)
            {
                startPressed = true;
                BankPanelShowAnim(false);
                StartCoroutine(turnWheel());
            }
        }
        else 
        {
            AudioManager.PlaySound(AudioManager.SoundID.ERROR, 1.0f);
            noRotationsPopUpHint.SetActive(true);
            goWheel2Hide.transform.localPosition = new Vector3(0, 0, 1f);

            SceneControl.Instance.menu.SortByZTkButtons();
        }
	}
    
    /// <summary>
    /// Waits half a second, starts the spin, then spends a rotation; the count label refreshes on
    /// the next windowMode change, such as ROTATING.
    /// </summary>
    IEnumerator turnWheel() 
	{
        yield return new WaitForSeconds(0.5f);
        
        StartWheelFree();
        --bankPanel.rotationsCount;
    }

	/// <summary>
	/// Shared start for free and paid spins: it sets startPressed for the free path, resets the
	/// stop timer and enters ACCELERATION before asking for the winning sector.
	/// </summary>
	private void StartWheelFree()
	{
        startPressed = true;

        blowParticles.Play();
		rotationTime = 0;
		windowMode = eWOFMode.ACCELERATION;
		LoadSector();
        wheel.StartWheelRotate();

		if (dataCore.questManager.quests.Exists(x => x.name == "l5q8"))
		{
			//Interactive tutorial
			SceneControl.Instance.tutorial.WofStep(Tutorial.WOFTutorSteps.WOFStartSpin);
		}
    }
    
    /// <summary>
    /// Acts only while ROTATING, so calls after the first do nothing; the wheel is told which
    /// sector to land on.
    /// </summary>
    private void StopWheel()
    {
        if (windowMode == eWOFMode.ROTATING)
        {
            windowMode = eWOFMode.STOPPED;
            wheel.StopWheelRotating(targetSector);  
        }
    }
   
	/// <summary>
	/// The timer runs only in ROTATING, which PendWOFModeRotation sets once the wheel spins and the
	/// target is known. With MAX_ROTATION_TIME at 2, the wheel is stopped on the first frame past
	/// two seconds.
	/// </summary>
	void Update()
	{
		if (windowMode == eWOFMode.ROTATING)
		{
			rotationTime += Time.deltaTime;
			if (rotationTime > MAX_ROTATION_TIME)
			{
				StopWheel();
			}
		}
	}

	private void BuildWheel (iWOFSectorData[] sectorsData)
	{
        // Catches a window destroyed before a late callback, using Unity's overloaded null
        // comparison.
        if (this == null)
        {
            return;
        }
        
		mSectorsData = sectorsData;
		// Sector views are created once, and later builds only refresh their data. Ten clones of
		// the template share its parent and z and are turned 36 degrees apart, which covers the
		// full 360.
		if (sectors == null)
		{
			sectors = new List<GUIWOFSector>();

			float angle = 0;
			for (int i = 0; i < NUM_SECTORS; i++)
			{
				GameObject sectorObject = UnityEngine.Object.Instantiate(sectorInstance);
		        sectorObject.SetActive(true);
				sectorObject.transform.parent = sectorInstance.transform.parent;
				sectorObject.transform.localPosition = new Vector3(0, 0, sectorInstance.transform.localPosition.z);
				sectorObject.transform.Rotate(0, 0, angle);
		
				GUIWOFSector sectorScript = sectorObject.GetComponent<GUIWOFSector>();
		
				sectors.Add(sectorScript);
	
				angle += 36;
			}
		}
	
        goWheel2Hide.SetActive(true);
        WindowsController.ShowLoading(false);
        
        UpdateWindow();
		// Data fills in over the coroutine, and the template is hidden right after the coroutine
		// starts.
		StartCoroutine(SetSectorsData());
		sectorInstance.SetActive(false);

        UpdateWindow();
        Timer.WaitWhile(this, () => { return WindowsController.Instance.IsOpened(Prefabs.loading); });
	}

    /// <summary>
    /// Before each sector gets new data, a copy of its current look is placed just in front of it
    /// (z -0.1) as a child and faded out, so the old content dissolves over the new. Sectors update
    /// 0.05 s apart, about half a second for all ten.
    /// </summary>
    private IEnumerator SetSectorsData()
    {
        for (int i = 0; i < sectors.Count; ++i)
        {   
            GameObject go = Instantiate(sectors[i].gameObject);
            GUIWOFSector tempSector = go.GetComponent<GUIWOFSector>();
            
            if (tempSector != null)
            {
                tempSector.transform.parent = sectors[i].transform;
                tempSector.transform.localPosition = new Vector3(0, 0, -0.1f);
                tempSector.transform.localRotation = new Quaternion(0, 0, 0, 0);
                tempSector.transform.localScale = Vector3.one;
                
                tempSector.AnimateOutAndDestroy();
            }
            
            sectors[i].SetData(mSectorsData[i]);
            
            yield return new WaitForSeconds(0.05f);
        }
    }
    
	/// <summary>
	/// Shows only the controls for the current mode: the deceleration button also covers STOPPED,
	/// and the pointer is hidden only while loading.
	/// </summary>
	public void UpdateWindow()
    {
        Utilities.setText(lblRotationsCount, bankPanel.rotationsCount.ToString());
    
		btnStartFree.SetActive(windowMode == eWOFMode.IDLE_FREE);
		btnStart.SetActive(windowMode == eWOFMode.IDLE);
		btnStop.SetActive(windowMode == eWOFMode.ROTATING);
		btnBG.SetActive(windowMode == eWOFMode.LOADING_WHEEL);
		wheel.wheelPointer.SetActive(windowMode != eWOFMode.LOADING_WHEEL);
		btnAcceleration.SetActive(windowMode == eWOFMode.ACCELERATION);
		btnDeceleration.SetActive(windowMode == eWOFMode.DECELERATION || windowMode == eWOFMode.STOPPED);

        // With rotations available, this undoes StartWheel's no-rotation state: the hint is
        // hidden, goWheel2Hide returns to z 0 and the wheel moves to z -0.01, then the buttons are
        // re-sorted by z.
        if (bankPanel.rotationsCount > 0)
        {
            goWheel2Hide.transform.localPosition = Vector3.zero;
            noRotationsPopUpHint.SetActive(false);
            goWheel.transform.localPosition = new Vector3(goWheel.transform.localPosition.x,
                                                          goWheel.transform.localPosition.y,
                                                          - 0.01f);

            SceneControl.Instance.menu.SortByZTkButtons();
        }
    }

    /// <summary>
    /// On STOPPED, after 0.1 s the winning sector's icons are hidden and the prize window is
    /// queued. A prize containing a promo subscription closes this window first, clearing the
    /// closingProhibited that startPressed had set. Any other mode only refreshes the controls.
    /// </summary>
    private void OnWheelChngedMode(GUIWOFRotateController.eWheelMode mode)
    {
        if (mode == GUIWOFRotateController.eWheelMode.STOPPED) 
        {
            Timer.Delay(this, 0.1f, () =>
            {
                sectors[targetSector].HideIcons();
                closeWindowAfterGetPrizes = wheelSectorsData[targetSector].items.Find(x =>
                                                                            x.type == eItemType.PROMO_SUBSCRIPTION) != null;
                if (closeWindowAfterGetPrizes) 
                {
                    closingProhibited = false;
                    CloseSelf();
                }

                WindowsController.EnqueueWindow(Prefabs.WndWOFPrize, new GUIWndWOFPrize.WOFPrizeData
                                                                              { sData = wheelSectorsData[targetSector], 
                                                                                  free = freeRotation }, true, a =>
                {
                    // In the prize window's callback the quest manager counts the spin. If this
                    // window stays open, the bank panel comes back and, 0.1 s later, startPressed
                    // is cleared and the wheel reloads.
                    QuestManager qMgr = DataCore.questCore;
                    if (qMgr != null)
                    {   
                        qMgr.SpinWOF();
                    }

                    if (!closeWindowAfterGetPrizes)
                    {
                        BankPanelShowAnim();
                        Timer.Delay(this, 0.1f, () => 
                        {
                            startPressed = false;
                            SetData();
                        });
                    }
                }
                );
            });
        }
        else
        {
            UpdateWindow();
        }
    }
   
	/// <summary>
	/// Free spins already have targetSector from the profile, so they only wait for the wheel. Paid
	/// spins call wheelFortune.spin under a 15 s waiting operation that closes the window on
	/// timeout. The rotating mode is entered only from the reply, so the two-second stop timer
	/// never starts before the target arrives.
	/// </summary>
	private void LoadSector()
	{
        if (freeRotation)
        {
            PendWOFModeRotation();
        }
        else
        {
            WaitingOperation wo = new WaitingOperation(15f, JustClose);
            cbunch.Add(wo);
            wo.RunNext(() =>
                       {
                var op = cbunch.Add(json =>
                {
                    wo.Finish();

                    PendWOFModeRotation();
                    // The server's sector is one-based: sector 3 gives index 2.
                    targetSector = json.GetObject("bonus").GetInt("sector", 0) - 1;
                   },
                    r =>
                {
                    wo.Finish();
                    ShowNetworkError();
                });

                BackEndRequest.CallWithSession("wheelFortune.spin", null, op.Succeed, op.Fail);
            });
        }
    }

    /// <summary>
    /// Keeps waiting while the wheel is not in ROTATE; the first check that sees ROTATE switches to
    /// ROTATING and ends the wait.
    /// </summary>
    private void PendWOFModeRotation()
    {
        Timer.WaitWhile(this, () =>
                        { 
                            if (wheel.wheelMode != GUIWOFRotateController.eWheelMode.ROTATE)
                            {
                                return true;
                            }
                            windowMode = eWOFMode.ROTATING;
                            return false;
                        });
    }
    
    /// <summary>
    /// Turns one sector's bonus array into a SectorDataItem with one item per entry, tagged with
    /// the sector index.
    /// </summary>
    private SectorDataItem ParseSector(ALNOMEX.JsonObject json, int id = 0)
	{
        SectorDataItem result = new SectorDataItem(id);
        
        var bonus = json.GetArray("bonus");
        foreach (object obj in bonus)
        {
            result.items.Add(ParseItem(obj as IDictionary<string, object>, id));
        }

        return result;
    }

    private iGameItem ParseItem(IDictionary<string, object> dict, int num)
    {
        // A missing count reads as 0 and a missing value as empty; a missing or unknown type stays
        // NONE.
        int count = dict.ContainsKey("count") ? int.Parse(dict["count"].ToString()) : 0;

        var type = eItemType.NONE;
        ConsumableResource consumable = null;
        var resource = dict.ContainsKey("value") ? dict["value"].ToString() : string.Empty;

        if (dict.ContainsKey("type"))
        {
            switch (dict["type"].ToString())
            {
                case "product":
                    type = eItemType.PRODUCT;
                    break;
                case "inventory":
                    type = eItemType.COLLECTION;
                    break;
                case "resource":
                    if (resource == "money")
                    {
                        type = eItemType.COINS;
                        // Under the "b" variant of the price test (any case), coins are multiplied
                        // by NUM_SECTORS, so 50 becomes 500.
                        count *= ABTester.GetValue("price").ToLower().Equals("b") ? NUM_SECTORS : 1;
                    }
                    else if (resource == "rubies")
                    {
                        type = eItemType.RUBIES;
                    }
                    else if (resource == "wheel_spins")
                    {
                        type = eItemType.SPIN;

                    }
                    else if (resource == "holiday_money")
                    {
                        type = eItemType.HOLIDAY;
                    }
                    else if (resource == "gem")
                    {
                        type = eItemType.GEM;
                        // Gems build their consumable from the nested data object, and every other
                        // resource kind builds it from the whole entry.
                        consumable = (ConsumableResource)BaseConsumable.Factory.Create(ALNOMEX.JsonObject.FromObject(dict["data"]));
                    }

                    if (consumable == null)
                    {
                        consumable = (ConsumableResource)BaseConsumable.Factory.Create(ALNOMEX.JsonObject.FromObject(dict));
                    }

                    break;
                case "promo":
                    if (resource == "subscription")
                    {
                        type = eItemType.PROMO_SUBSCRIPTION;
                    }
                    else if (resource == "25wofspinspromo")
                    {
                        type = eItemType.PROMO_25SPINS;
                    }
                  break;
                case "building":
                    type = eItemType.DECORBOX;
                    break;  
                default:
                    break;
            }
        }

        // A missing or null id becomes an empty string.
        string id = dict.ContainsKey("id") && dict["id"] != null ?  dict["id"].ToString() : string.Empty;
        return new WOFGameItem(type, count, resource, id, consumable);
    }

    /// <summary>
    /// Requests the profile under a 15 s waiting operation; on failure the window closes and the
    /// loading error shows.
    /// </summary>
    private void GetUserProfile(System.Action<UserProfile> onComplete)
    {
        WaitingOperation wo = new WaitingOperation(15f, JustClose);
        cbunch.Add(wo);
        wo.RunNext(() =>
        {
            var complete = cbunch.Add<UserProfile>(profile =>
            {
                wo.Finish();

                onComplete(profile);
            }, () =>
            {
                wo.Finish();
                JustClose();
                ShowNetworkError();
            });

            UserProfile.Request(complete.Succeed, complete.Fail, true);
        });
    }

    private void GetWheelContent(UserProfile profile)
    {
        // A profile carrying wheel JSON means a free spin: the sectors and winning sector come
        // from its params, and the bank panel is hidden. Otherwise the panel shows and the content
        // is fetched.
        freeRotation = profile.WheelOFJson != null;

        BankPanelOn(!freeRotation);

        if (freeRotation)
        {
            var data = profile.WheelOFJson.GetObject("params");
            wheelSectorsData = ParseWheelContent(data);
            targetSector = data.GetObject("bonus").GetInt("sector", 0) - 1;
            BuildWheel(wheelSectorsData);
            windowMode = eWOFMode.IDLE_FREE;
            closingProhibited = false;
        }
        else
        {
            closingProhibited = false;

            // The back-end operation is registered before the request so that the content
            // callbacks can complete or fail it.
            var beOperation = cbunch.Add<ALNOMEX.JsonObject>(json =>
            {
                wheelSectorsData = ParseWheelContent(json);

                BuildWheel(wheelSectorsData);
                windowMode = eWOFMode.IDLE;
            }, () =>
            {
                ShowNetworkError();
            });

            WaitingOperation wo = new WaitingOperation(15f, JustClose);
            cbunch.Add(wo);

            wo.RunNext(() =>
            {
                var contentRequest = cbunch.Add<ALNOMEX.JsonObject, ALNOMEX.BackEndResult>(
                    json =>
                    {
                        wo.Finish();
                        beOperation.Succeed(json);
                    },
                    r =>
                    {
                        wo.Finish();
                        beOperation.Fail();
                    });

                BackEndRequest.CallWithSession("wheelFortune.content", Utilities.GetNeedItemsJson(), contentRequest.Succeed,
                                                                                                     contentRequest.Fail);
            });
        }
    }

    private iWOFSectorData[] ParseWheelContent(ALNOMEX.JsonObject json)
    {
        // This also refreshes the bank's rotation count from the same JSON. freeRotation must be
        // set first, because it picks the array key.
        bankPanel.UpdateRotationCount(json);
        iWOFSectorData[] wofSectorsData = new iWOFSectorData[NUM_SECTORS];
        IList sectorList = freeRotation ? json.GetArray("wheel") : json.GetArray("sectors");
        foreach (IDictionary<string, object> sector in sectorList)
        {
            // Sector numbers are one-based, so number 10 fills index 9. Entries without a bonus
            // leave their slot null, and numbers past NUM_SECTORS are dropped.
            int sectorIndex = int.Parse(sector["number"].ToString()) - 1;
            if (sector.ContainsKey("bonus"))
            {
                var bonusData = ParseSector(ALNOMEX.JsonObject.FromObject(sector), sectorIndex);
                if (sectorIndex < NUM_SECTORS) wofSectorsData[sectorIndex] = bonusData;
            }
        }

        return wofSectorsData;
    }

    private void JustClose()
    {
        // Cleared first, since a pending spin sets it through startPressed.
        closingProhibited = false;
        CloseSelf();
    }

    private void ShowNetworkError()
    {
        // Skips a window already destroyed when a late callback fails.
        if (this != null)
        {
            JustClose();
            GUIErrorPopup.ShowLoadingError();
        }
    }
}
