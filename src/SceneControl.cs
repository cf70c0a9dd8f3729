using UnityEngine;
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;

public class SceneControl : MonoBehaviour
{
    public       int cameraDeadZonePxls = 10;

    [HideInInspector] public float cameraSize;
    [HideInInspector] public CCMenu menu;
	     public MouseOverController mouseOver { get { return mMouseOver; } }
    MouseOverController mMouseOver;

    public Camera guiCamera;
    [HideInInspector] public static Vector2 guiCameraPixelSize;

    [HideInInspector] public UIController mainUIController;
    [HideInInspector] public AudioManager audioManager;

    public GameObject loadingPrefab;
    public GameObject SceneEffectsRoot;
    public GameObject shadowSurface;

    public static float screenWidth;
    public static float screenHeight;
    public static float camAspect;
    
    private static int mLastScreenWidth;
    private static int mLastScreenHeight;

    public static bool territoryEditMode = false;
    
    public Render render;

    public DataCore dataCore;

    public GenericConfig genericConfig;

    public WindowsController windowsController;

    public Tutorial tutorial;

    private static SceneControl instance;

    public float shadowSurfaceDefaultZ;

    public CoreTime coreTime = new CoreTime();

    public event Action ScreenSizeChanged;

    public static event Action<bool> BeforeSceneOnApplicationPause;
    public static event Action       BeforeSceneOnApplicationQuit;

    public static void InitBeforeSceneEvents()
    {
        GC.KeepAlive(MonoEventsHelper.instance);
    }

    public interface ISceneTimer
    {
        float elapsed { get; }
        void Restart();
    }

    private class SceneTimers
    {
        List<WeakReference> timers = new List<WeakReference>();

        public ISceneTimer Create()
        {
            var timer = new SceneTimer();
            timers.Add(new WeakReference(timer));
            return timer;
		}

		public void Update()
		{
            for(int i = 0; i < timers.Count; )
            {
                var timer = timers[i].Target as SceneTimer;
                if( timer != null )
                {
                    timer.Update();
                    ++i;
                }
                else
                    timers.RemoveAt( i );
            }
        }

		class SceneTimer : ISceneTimer
		{
            public float elapsed { get; private set; }
			
			public void Restart()
			{
                elapsed = 0f;
            }

            internal void Update()
            {
                elapsed += Time.deltaTime;
            }
        }
    }

	SceneTimers sceneTimers = new SceneTimers();

    public ISceneTimer CreateTimer()
    {
        return sceneTimers.Create();
    }

    private class ScheduledSceneLoadContext
    {
        public bool bEnabled;
        public string SceneName = string.Empty;
    }

    ScheduledSceneLoadContext ScheduledSceneLoadCtx = new ScheduledSceneLoadContext();

    public static SceneControl Instance
    {
        get
        {
            return instance;
        }
    }

    public event Action<CloudSaveTriggers.Types> CloudSaveTriggered;
    public event Action CloudSaved;

    public static void WaitForLoadingComplete(Action onComplete)
    {
        Timer.WaitWhile(() => 
        {
            if(instance != null && instance.loadingComplete)
            {
                onComplete();
                return false;
            }
            return true;
        }, 0);
    }
    #region Fields and properties

    private Vector2 allowTouchDelta
    {
        get
        {
            float dpi = Screen.dpi <= 0f ? 160f : Screen.dpi;

            float pixelDelta = (dpi * ALLOW_MOVE_CAM_mm) / 25.4f;
            return new Vector2(pixelDelta, pixelDelta);
        }
    }

    int    updateCounter;
    public static int UpdateCounter
    {
        get { return instance != null ? instance.updateCounter : 0; }
    }
    
    bool destroyPending = false;
    
	static int destroyCounter = 0;
    public Func<bool> GetThisAliveCondition()
    {
        int thisCounter = destroyCounter;
        return () => thisCounter == destroyCounter;
	}

    [HideInInspector]
    public Vector2 touchPos;

    Vector2 startTouchPos;
    Vector2 prevTouchPos;
    [HideInInspector]
    public Vector2 touchPosUV;
    Vector2 touchPosGUIUV;

    bool isCameraMoved;
    bool isJustMultiTouched;
    bool isMultiTouch;
    const float ALLOW_MOVE_CAM_mm = 1.5f;
    
    Transform mTransform;
    public const string mFreeClickSprite_PerfabName = "FreeClick/FreeClickSprite";

    public FreeClickSprite mFreeClickSprite;
    public FreeClickSprite FreeClickSprite { get { return mFreeClickSprite; } }

    private float zoomRate = 0f;
    private float savedZoom;
    private Vector3 savedCamPos;
    private bool isSavedCamPosZoom = false;

    public GameObject longTapPrefab;
    GameObject goLongTap;
    Vector3 longTapAnimOffset = new Vector3(0.0f, 0.3f, 0.0f);

    protected bool isInitialized;

    [HideInInspector]
    CameraController mCameraController;

    const float GUI_CAMERA_DESIGN_SIZE_PHONE = 0.75f;
    const float GUI_CAMERA_DESIGN_SIZE_TAB = 1.2f;

    IdleService mIdleService;
    DeepLinkProcessor _deepLinkProcessor;

    const float LevelUpCheckPeriod = 2f;

    public List<Camera> cameras;

    static float _CyclicTime;
    float _userLastActivityTime;

    Coroutine longTouch;
    bool _BeganTouchOnGameState;
    bool longTouchStarted;
    bool longTouchEnded;

    bool _GemsForceOff;
    bool _GemsAnimatorOff;
    bool _GemsTrailOff;

    Vector2 v0;
    Vector2 v1;
    Vector2 v2;

    private bool _loadingComplete;

    public Vector2 LastTouchPosGUIUV { get { return this.touchPosGUIUV; } }

    public bool loadingComplete
    {
        get { return _loadingComplete; }
        set
        {
            if(_loadingComplete != value)
            {
                Log.Write("SceneControl", "loadingComplete change {0}->{1}", _loadingComplete, value);
                _loadingComplete = value;
            }
        }
    }

    public IdleService idleService
    {
        get
        {
            if(mIdleService == null)
            {
                mIdleService = new IdleService(this);
            }
            return mIdleService;
        }
    }
    
    #endregion

    public IEnumerator AutoTest_EditBuildingsProc()
    {
        TileLayer layer = Render.Getlayer_Buildings();
        yield return new WaitForSeconds(1.0f);

        var buildings = layer.AllTiles.Where(tile => tile.BuildType == BuildingTypeEnum.RESIDENCE).ToList();

        while(true)
        {
            int buildingIndex = Mathf.FloorToInt(UnityEngine.Random.value * buildings.Count);
            var tb = buildings[buildingIndex] as ITileBuilding;

            v0 = tb.Position;
            v1 = v0 + new Vector2(Mathf.FloorToInt(UnityEngine.Random.value * 10f) - 5f, Mathf.FloorToInt(UnityEngine.Random.value * 10f) - 5f);
            v2 = v0 + new Vector2(Mathf.FloorToInt(UnityEngine.Random.value * 10f) - 5f, Mathf.FloorToInt(UnityEngine.Random.value * 10f) - 5f);

            GameState.switchTo(new GameStateEditBuild());
            yield return new WaitForEndOfFrame();

            var moveState = new GameStateMoveBuild(tb, false);
            GameState.switchTo(moveState);
            yield return new WaitForEndOfFrame();

            var popup = tb.Transform.gameObject.GetComponentInChildren<GUIPopupEditBuilding>();
            if(UnityEngine.Random.value < 0.33f)
                moveState.DebugEntry(v0);
            else if(UnityEngine.Random.value < 0.66f)
                moveState.DebugEntry(v1);
            else
                moveState.DebugEntry(v2);

            if(UnityEngine.Random.value < 0.5f)
                popup.okCall();
            else
                popup.CancelCall();

            yield return new WaitForEndOfFrame();
            GameState.switchTo(new GameStatePlay());
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }
    }
    
    void OnDestroy ()
    {
        if(destroyPending){
            return;
        }
        destroyPending	= true;
        ++destroyCounter;
        GameState.active = null;
        Render.ShutdownInstance();
        DataCore.ShutdownInstance();
        
        WindowsController.Clear();
        MessageSystem.Clear();

        UserProfile.Received -= ProfileReceived;
		
		
		if(mMouseOver != null)
		{
			mMouseOver.OnDestroy();
			mMouseOver = null;
		}
		
		GlobalMessenger.Broadcast("GamePlayStopped");
        instance = null;
        if(DataCore.isDataCoreCreated())
        {
            DataCore.Instance.LevelUp -= Instance_LevelUp;
        }
    }
    
    void Awake()
    {
        LoadLevelTracker.Activate();
        MessageSystem.Clear();
        LogMonitor.Init();
        instance = this;
        mTransform = this.transform;

        mCameraController = GetComponent<CameraController>();
        if(longTapPrefab)
        {
            goLongTap = Instantiate(longTapPrefab);
            goLongTap.SetActive(false);
        }

        if(Input.mousePresent)
        {
            mMouseOver = new MouseOverController();
        }

        mLastScreenWidth = Screen.width;
        mLastScreenHeight = Screen.height;
	}
	
    void Start ()
    {
        Core.OnSceneCreated(typeof(AquapolisGameRules));
        StartCoroutine(AutoSaveRoutine());

        cloudSaveProcessor = new CloudSaveProcessor(this);
        cloudSaveTriggers = new CloudSaveTriggers(null);

        ServerData.GetData(data => 
        {
            if(!this) return;

            object obj;
            if(data.TryGetValue("cloudSave", out obj))
                cloudSaveTriggers = new CloudSaveTriggers(JsonObject.FromObject(obj));

            if(data.TryGetValue("holiday", out obj))
            {
                var holidayData = new HolidayEvent.Data(JsonObject.FromObject(obj));
                WaitForLoadingComplete(() =>
                {
                    var info = DataVault.Vault.CreateChild("holidayData");
                    holidayData.Store(info);
                    HolidayEvent.Setup(holidayData);
                });
            }
            CheckForHolidayStop();

            if(!GameInfo.isAmazonBuild)
                ServerTunableTracker.TrackStart();
        });

        DailyBonusLoader.LoadData();
    }
    

    void Instance_LevelUp()
    {
        TryPreloadUFOAndLab();
        if (LabPreloaded)
        {
            DataCore.Instance.LevelUp -= Instance_LevelUp;
        }
    }

    private void TryPreloadUFOAndLab()
    {
        if (DataCore.questCore.gameProgress.isUFOAvailable() && !UFOPreloaded)
        {
            PreloadUFO();
            UFOPreloaded = true;
        }

        if (DataCore.questCore.gameProgress.isUFOFinished() && !LabPreloaded)
        {
            PreloadLaboratory();
            LabPreloaded = true;
        }
    }

    static bool UFOPreloaded = false;
    static bool LabPreloaded = false;

    private void PreloadUFO()
    {
    }

    private void PreloadLaboratory()
    {
    }

    bool isPreloading = false;

    void OnGUI()
    {
        if (isPreloading)
        {
            var preloaderTextColor = GUI.color;
            var preloaderBgColor = GUI.backgroundColor;

            GUI.color = new Color(0.1f, 1f, 1f, 1.95f);
            GUI.backgroundColor = new Color(0.1f, 1f, 1f, 1.95f);
            GUI.skin.label.alignment = TextAnchor.MiddleCenter;
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty);
            GUI.Label(new Rect(0f, 0, Screen.width, Screen.height), "Preloading");

            GUI.color = preloaderTextColor;
            GUI.backgroundColor = preloaderBgColor;
        }

        while (penedOnGUIActions.Count > 0)
        {
            var action = penedOnGUIActions.Dequeue();
            action.Fire();
        }
    }

    public Queue<Action> penedOnGUIActions = new Queue<Action>();
    public void PendOnGUIAction(Action action)
    {
        penedOnGUIActions.Enqueue(action);
    }
    
	[Obsolete]
    public void assetBundlemanager_OnSpriteCollectionAdd(string name, tk2dSpriteCollectionData collection)
    {
        Render.Instance.AddSpriteCollection(name, collection);
        DataCore.Instance.AddSpriteCollection(name, collection);
    }
        
    
    
    public void ExitFromGame()
    {
        windowsController.CloseAllWindows(false);
        StartCoroutine(WaitAndExit());
    }
    IEnumerator WaitAndExit()
    {
        yield return new WaitForSeconds(1.0f);
        Application.Quit();
    }

    protected IEnumerator AutoSaveRoutine()
    {
        TimeSpan max_span = TimeSpan.FromSeconds(15);
        while (!destroyPending)
        {
            if (loadingComplete)
            {
                int events = Analytics.EventsCount;
                double start_cost = Analytics.AnalyticsCost;
                var stamp = DateTime.UtcNow;
                while (!savePended)
                {
                    TimeSpan span = DateTime.UtcNow - stamp;
                    if (events != Analytics.EventsCount && span > max_span)
                        break;

                    if (Analytics.AnalyticsCost - start_cost > 0.5)
                        break;

                    yield return new WaitForSeconds(1.0f);
                }

                var debugWatch = Stopwatch.StartNew();
                while(!SaveFileCloudStorage.CanSave)
                {
                    yield return new WaitForEndOfFrame();
                    TooLongTrack(ref debugWatch, 30f, "AutoSaveRoutine", "LongNotCanSave");
                }

                var prevStamp = LocalSaveFile.Info.lastSave;
                if (!destroyPending)
                {
                    SaveState();
                    var newStamp = LocalSaveFile.Info.lastSave;
                    if (newStamp == prevStamp)
                    {
                        Analytics.ProcessStep("AutoSaveRoutine", "SaveState", "Unchanged stamp: " + newStamp);
                    }
                }

                savePended = false;
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    protected int GetCurrentUserIntegralProgress()
    {
        if (!DataCore.isDataCoreCreated())
        {
            return (int)Analytics.AnalyticsCost;
        }
        return DataCore.Instance.xp + DataCore.Instance.rubies + DataCore.Instance.coins + (int)Analytics.AnalyticsCost;
    }

    void CheckForHolidayStop()
    {
        HolidayEvent.CheckForHolidayStop(new AsyncCallback<bool>(hasAdminBonus =>
        {
            if (hasAdminBonus)
            {
                UserProfile.Invalidate();
                if (this != null)
                    CheckAndShowAdminAward();
            }
        }, null));
    }

    static void TooLongTrack(ref Stopwatch watch, float maxSeconds, string processName, string reason)
    {
    }


    CloudSaveProcessor cloudSaveProcessor;
    CloudSaveTriggers cloudSaveTriggers;

	class CloudSaveProcessor
	{
        SceneControl sceneControl;

        DateTime lastSaveTime;

        public CloudSaveProcessor(SceneControl sceneControl)
        {
            this.sceneControl = sceneControl;
            this.lastSaveTime = LocalSaveFile.Info.lastSave;

            sceneControl.StartCoroutine(this.SaveToCloudProcess());
        }
        
		public bool cloudSavePended { get; private set; }

        
        void BeforSave()
        {
            lastSaveTime = LocalSaveFile.Info.lastSave;
        }
        
        IEnumerator SaveToCloudProcess()
        {
            while (true)
            {
                while (!UserNetworkSessionController.IsSessionStarted)
                {
                    yield return new WaitForEndOfFrame();
                }

                var debugWatch = Stopwatch.StartNew();
                while(!SaveFileCloudStorage.CanSave)
                {
                    yield return new WaitForEndOfFrame();
                    SceneControl.TooLongTrack(ref debugWatch, 30f, "SaveToCloudProcess", "LongNotCanSave");
                }

                while (!sceneControl.loadingComplete)
                {
                    yield return new WaitForEndOfFrame();
                }

                var trigType = sceneControl.cloudSaveTriggers.GetTriggered();
                if (trigType != CloudSaveTriggers.Types.None || this.cloudSavePended)
                {
                    Log.Write("Info", "Analytics.GameSaveTriggered " + trigType);
                    Analytics.GameSaveTriggered(trigType);
                    debugWatch = Stopwatch.StartNew();
                    while (lastSaveTime == LocalSaveFile.Info.lastSave || sceneControl.savePended)
                    {
                        this.sceneControl.PendSave();
                        yield return new WaitForSeconds(1.0f);
                        SceneControl.TooLongTrack(ref debugWatch, 30f, "SaveToCloudProcess", "LongLocalSave");
                    }

                    if (sceneControl.cloudSaveTriggers.GetTriggered() == CloudSaveTriggers.Types.None 
                        && !this.cloudSavePended)
					{
                        continue;
					}
				}
                else
				{
                    yield return new WaitForSeconds(1.0f);
                    continue;
                }
                

				if (!UserNetworkSessionController.IsSessionStarted || !SaveFileCloudStorage.CanSave
                    || !sceneControl.loadingComplete)
                {
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }


                var inProgress = true;
				Action onSaveToServerOK = () => { inProgress = false; };

                Action onSaveToServerFail = () =>
                {
                    inProgress = false;
                    Analytics.ProcessStep("SaveToCloudProcess", "PushLocalSaveToServer", "FAIL");
                };

                BeforSave();
                try
                {
                    SaveFileCloudStorage.PushLocalSaveToServer(onSaveToServerOK, onSaveToServerFail);
                }
                catch(Exception ex)
                {
                    LogMonitor.ReportError(ex);
                    inProgress = false;
                    continue;
                }
				debugWatch = Stopwatch.StartNew();
                while (inProgress)
                {
                    yield return new WaitForEndOfFrame();
                    SceneControl.TooLongTrack(ref debugWatch, 30f, "SaveToCloudProcess", "LongCloudSave");
                }
				
				this.cloudSavePended = false;
                sceneControl.cloudSaveTriggers.Reset();

				try
                {
                    sceneControl.CloudSaved.Fire();
                }
                catch(Exception ex)
                {
                    LogMonitor.ReportError(ex);
                }
            }
        }

        public void PendSave()
        {
            this.cloudSavePended = true;
        }

        public bool SaveNow()
        {
            if(!UserNetworkSessionController.IsSessionStarted || !SaveFileCloudStorage.CanSave
                    || !sceneControl.loadingComplete)
            {
                Log.Trace("PushLocalSaveToServerSync NOT ALLOWED");
                return true;
            }

            if (this.lastSaveTime == LocalSaveFile.Info.lastSave)
            {
                Log.Trace("PushLocalSaveToServerSync NO NEED");
                return true;
            }
            
            BeforSave();
            
            Log.Trace("PushLocalSaveToServerSync...");
            var ok = SaveFileCloudStorage.PushLocalSaveToServerSync();
            Log.Trace("PushLocalSaveToServerSync " + (ok ? "OK" : "FAILED"));
            return ok;
        }
    }

    private class DeepLinkProcessorNoWindows : DeepLinkProcessor
    {
        protected override bool CanProcess()
        {
            return WindowsController.Instance.activeWindow == null && NetworkService.IsSessionIntialized;
        }
    }

    private class MonoEventsHelper : MonoBehaviour
    {
        static MonoEventsHelper mInstance;

        public static MonoEventsHelper instance
        {
            get
            {
                if(mInstance == null)
                {
                    mInstance = PersistentGameObject.GetOrAddComponent<MonoEventsHelper>("SceneControl.MonoEventsHelper");
                }
                return mInstance;
            }
        }

        void OnApplicationPause(bool paused)
        {
            if(SceneControl.Instance == null)
            {
                SceneControl.BeforeSceneOnApplicationPause.FireSafe(paused);
            }
        }

        void OnApplicationQuit()
        {
            if(SceneControl.Instance == null)
            {
                SceneControl.BeforeSceneOnApplicationQuit.FireSafe();
            }
        }
    }
    
    public void CloseActiveWindow()
    {
        WindowsController.Instance.CloseWindowByBacktap();
    }

    

    void SaveSceneData(IStateWriteFlow flow)
    {
        var bw = flow.writer;

        var usedDataVaultPos = DataVaultBinaryStorage.PrepareSave(bw);

        dataCore.Save(flow);
        render.Save(flow);

        Tutorial.Save(bw);
        genericConfig.Save(bw);


        var convertToNewFormat = true;
        if(convertToNewFormat)
        {
            DataVault.ConvertToTree();
        }

        DataVaultBinaryStorage.Save(bw, usedDataVaultPos);
    }

    byte[] GetSceneStateData()
    {
        if (!loadingComplete)
        {
            throw new InvalidOperationException("Scene not loaded.");
        }
        PreSave();

        using(var flow = new StateWriteFlow())
        {
            SaveSceneData(flow);
            return flow.Finish();
        }
    }

	public static event Action OnSave;

	/// <summary>
	/// Возможно контекст сохранения будет null.
	/// Тогда создастся дефолтный контекст по-умолчанию.
	/// После сохранения будет записана инфа в контекст.
	/// </summary>
	public void SaveState(IStateWriteContext context = null)
    {
        DataVault.SetValue("contVer", GeneratedVersion.APP_CONTENT_VERSION_DEFAULT);

        context = context ?? StateWriteContext.Context;
        context.SetupData(GetSceneStateData());
        context.Commit();

        GameInfo.TryRemoveUserIdsFromUnityPrefs();

		OnSave.Fire();
    }

    void PreSave()
    {
        DataVault.SetValue("cameraPosition", new Vector2(this.GetComponent<Camera>().transform.localPosition.x,
                                                         this.GetComponent<Camera>().transform.localPosition.y));
        DataVault.SetValue("cameraScale", this.GetComponent<Camera>().orthographicSize);
        genericConfig["playerBoughtRubies"] = dataCore.playerBoughtRubies;
        genericConfig["playerUsedRubiesAfterBought"] = dataCore.playerUsedRubiesAfterBought;
        RateUs.OnPreSave();
    }

    public void LoadState(IStateLoadContext context = null)
    {
        CoroutineHelper.IterateSimple(LoadStateRoutine(context));
    }

    public IEnumerable LoadStateRoutine(IStateLoadContext context = null)
    {
        StartupLogger.Log("loadState");

        if(context != null)
        {
            using (var enumerator = CoreLoadStateRoutine(context).GetEnumerator() as IEnumerator<object>)
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    GC.KeepAlive(item);

                    yield return new WaitForEndOfFrame();
                }
            }

            GameInfo.TryRemoveUserIdsFromUnityPrefs();
        }
        
        StartupLogger.Log("postLoad");
        yield return new WaitForEndOfFrame();

        PostLoad();
    }

    void ShowMandatoryUpdateInLoading()
    {
        GameObject cameraMessagesCamera = GameObject.Find("MessagesCamera");
        if (cameraMessagesCamera != null && cameraMessagesCamera.GetComponent<Camera>() != null && cameraMessagesCamera.GetComponent<CCMenuControl>() == null)
        {
            cameraMessagesCamera.AddComponent<CCMenuControl>();
        }
        CrossfadeEffect.StartEffect(0.3f);

        GameObject loadingController = GameObject.Find("LoadScene");
        if (loadingController != null)
        {
            loadingController.SetActive(false);
        }

        WindowsController.InstantiateWindowPrefab(Prefabs.WndMandatoryUpdate);
    }

    void ThrowMandatoryUpdate(IStateLoadContext context)
    {
        ShowMandatoryUpdateInLoading();
        throw new InvalidOperationException(
            string.Format("Cannot load scene data version {0} (maximum supported is {1})", (int)context.format,
                          (int)StateFormat.Last));
    }

    void ThrowMandatoryUpdate(string message)
    {
        ShowMandatoryUpdateInLoading();
        throw new InvalidOperationException(message);
    }

    void CoreLoadState(IStateLoadContext context)
    {
        CoroutineHelper.IterateSimple(CoreLoadStateRoutine(context));
    }
    
    IEnumerable CoreLoadStateRoutine(IStateLoadContext context)
	{
        if(context is EmptyStateLoadContext)
            yield break;

        if (context.format > StateFormat.Last)
        {
            ThrowMandatoryUpdate(context);
        }

        ALNOMEX.PlayerPrefs.Clear();

        StartupLogger.Log("coreTime.OnLoad");
        coreTime.OnLoad(context.lastSave);

        if(context.format >= StateFormat.CompactActualWidgetsState)
        {
            StartupLogger.Log("DataVaultBinaryStorage.LoadPrepared");
            DataVaultBinaryStorage.LoadPrepared(context.reader);
            var convertToNewFormat = true;
            if(convertToNewFormat)
            {
                DataVault.ConvertToTree();
            }
        }
        else
        {
            DataVault.Clear();
        }
        yield return new WaitForEndOfFrame();

        int contentVersion = DataVault.GetInt32("contVer", 0);
        if(contentVersion > GeneratedVersion.APP_CONTENT_VERSION_DEFAULT)
        {
            ThrowMandatoryUpdate("Loaded content version is " 
                + contentVersion + ". But application support only " + GeneratedVersion.APP_CONTENT_VERSION_DEFAULT + ".");
        }

        dataCore.Load(context);

        yield return new WaitForEndOfFrame();
        var renderEnumerator = render.Load(context).GetEnumerator();
        try
		{
            while (renderEnumerator.MoveNext())
            {
                var item = renderEnumerator.Current;
                GC.KeepAlive(item);

                yield return new WaitForEndOfFrame();
            }
        }
        finally
        {
            var disposable = renderEnumerator as IDisposable;
            if(disposable != null)
                disposable.Dispose();
        }

        yield return new WaitForEndOfFrame();

        Tutorial.Load(context);

        if(context.format >= StateFormat.GenericConfigAdded)
        {
            genericConfig.Load(context);
        }

        if(context.format >= StateFormat.CompactActualWidgetsState)
        {
            DataVaultBinaryStorage.Load(context.reader);
        }

        SavePatchProcessor.ProcessAll(dataCore, context.format, StateFormat.Last);

        UpdateGemsVersion();
    }

    void UpdateGemsVersion()
    {
        int gemsVersion = DataVault.GetInt32("GemsVer", 1);
        if(gemsVersion < 2)
        {
            for(int i = 0; i < DataCore.Instance.gemStonesStorage.Count; i++)
            {
                var stone = DataCore.Instance.gemStonesStorage[i];
                DataCore.Instance.gemStonesStorage[i] = GemStone.GenerateGemStone(stone.GemClass, stone.FirstPropertyType);
            }

            for(int i = 0; i < DataCore.Instance.gemStoreData.Count; i++)
            {
                var entry = DataCore.Instance.gemStoreData[i];
                if(!entry.bought)
                {
                    entry.stone = GemStone.GenerateGemStone(entry.stone.GemClass, entry.stone.FirstPropertyType);
                }
            }

            foreach(TileBuilding building in Render.Getlayer_Buildings().AllTiles)
            {
                for(int i = 0; i < building.gemStones.Length; i++)
                {
                    var stone = building.gemStones[i];
                    if(stone != null)
                    {
                        stone.Deactivate(building);
                        stone = GemStone.GenerateGemStone(stone.GemClass, stone.FirstPropertyType);
                        building.gemStones[i] = stone;
                        stone.Activate(building);
                    }
                }
            }

            DataVault.SetValue("GemsVer", 2);
        }
    }

    void PostLoad()
    {
        var holidayInfo = DataVault.Vault.GetChild("holidayData", true);
        if(holidayInfo != null)
        {
            HolidayEvent.Setup(new HolidayEvent.Data(holidayInfo));
        }

        mCameraController.OnGamePlayStarted();
        dataCore.PostLoad();
        render.PostLoad(mCameraController);

        dataCore.playerBoughtRubies = genericConfig["playerBoughtRubies", false];
        dataCore.playerUsedRubiesAfterBought = genericConfig["playerUsedRubiesAfterBought", false];

        RateUs.OnPostLoad();
        Contract.OnPostLoad();
        QuestBuildingData.ClearCache();

        UserProfile.Received += ProfileReceived;
        mainUIController.CheckAndUpdateNewMarkers();

        TryPreloadUFOAndLab();
        DataCore.Instance.LevelUp += Instance_LevelUp;

        DailyBonusLoader.PreloadBundles();

        Log.Write("SceneControl", "PostLoad Tutorial.tutorialFinished=" + Tutorial.tutorialFinished);
        if(Tutorial.tutorialFinished)
        {
            StartDeepLinkProcess();
        }
        else
        {
            tutorial.TutorialComplete += StartDeepLinkProcess;
        }
    }

    void StartDeepLinkProcess()
    {
        Log.Write("SceneControl", "StartDeepLinkProcess()");
        if(_deepLinkProcessor == null)
        {
            _deepLinkProcessor = gameObject.AddComponent<DeepLinkProcessorNoWindows>();
        }
    }

    void SaveCloudNow()
    {
        SaveState();
        if(cloudSaveProcessor != null && cloudSaveProcessor.SaveNow())
        {
            Log.Trace("BackEndRequest.SendAllOneWayNow...");
            var ok = BackEndRequest.SendAllOneWayNow();
            Log.Trace("BackEndRequest.SendAllOneWayNow " + (ok ? "OK" : "FAILED"));
        }
    }
    
    bool savePended = false;

    public void PendSave(bool pendCloud = false)
    {
        savePended = true;
        if(cloudSaveProcessor != null)
		{
            cloudSaveProcessor.PendSave();
		}
    }

    public void SaveCloudAsync(Action onComplete)
    {
        if(cloudSaveProcessor == null)
        {
            Log.Error("SaveCloudAsync FAILED: cloudSaveProcessor is null");
            onComplete.Fire();
            return;
        }
        PendSave();
        
        cloudSaveProcessor.PendSave();

		Timer.WaitWhile(this, () =>
		{
			if(savePended || cloudSaveProcessor.cloudSavePended)
				return true;

			onComplete.Fire();
            return false;
        });
    }

    public static void CloudSaveTrigger(CloudSaveTriggers.Types type)
    {
        if(instance == null || !instance.loadingComplete)
            return;

        Log.Write("Info", "CloudSaveTrigger " + type);

        instance.cloudSaveTriggers.Increment(type);
        instance.CloudSaveTriggered.Fire(type);
    }
    
    public IEnumerator CheckAndAddXpRoutine()
    {
        while(!destroyPending)
        {
            if(loadingComplete)
            {
                DataCore.questCore.AddNewQuests();

                if (WindowsController.Instance != null && WindowsController.Instance.isWindowsControllerFree()
                    && DataCore.Instance != null)
                {
                    dataCore.CheckNewLevel();
                }
            }
            yield return new WaitForSeconds(LevelUpCheckPeriod);
        }
    }

    [HideInInspector]
    public static float texelSize = 0;

	public void InitAllCameras() 
    {
        screenHeight = Mathf.Min(Screen.width, Screen.height);
        screenWidth = Mathf.Max(Screen.width, Screen.height);

        if(Utilities.isDevicePhone())
        {
            guiCamera.orthographicSize = GUI_CAMERA_DESIGN_SIZE_PHONE;
            
            if(GetComponent<Camera>().aspect < 1.6666666f)
            {
                guiCamera.orthographicSize *= 1.6666666f / GetComponent<Camera>().aspect;
            }
        }
        else
        {
            guiCamera.orthographicSize = GUI_CAMERA_DESIGN_SIZE_TAB;
        }
			
        Camera messageCamera = GameObject.Find( "MessagesCamera" ).GetComponent<Camera>();
		messageCamera.orthographicSize = SceneControl.Instance.guiCamera.orthographicSize;
		
        guiCameraPixelSize = new Vector2(guiCamera.orthographicSize * 2.0f * guiCamera.aspect / (float)Screen.width, guiCamera.orthographicSize * 2.0f / (float)Screen.height);

        texelSize = 0.00325f;

        mCameraController.InitCamera();

        var maxOrthographicSize = mCameraController.camSizeDif;

        const float lowerDiagonalValue = 0.0625f;
        float diagonalForMaxPref = new Vector2(screenWidth, screenHeight).magnitude * lowerDiagonalValue;
        zoomRate = maxOrthographicSize / diagonalForMaxPref;

        Log.Trace("cameraMain/gui size: " + cameraSize + " " + guiCamera.orthographicSize);
    }

    void OnApplicationPause(bool paused)
    {
        Log.Trace(string.Format( "SceneControl.OnApplicationPause({0})", paused));

        BeforeSceneOnApplicationPause.FireSafe(paused);

        Log.Write("SceneControl", string.Format("OnApplicationPause loadingComplete={0}", loadingComplete));

        if(loadingComplete)
        {
            coreTime.OnPause(paused);

            Log.Trace("OnApplicationPause " + paused + " " + Time.time);

            if (GameState.active != null)
            {
                GameState.active.OnApplicationPause(paused);
            }

            render.OnApplicationPause(paused);
            dataCore.OnApplicationPause(paused);
            audioManager.OnApplicationPause(paused);

            if(paused)
            {
                dataCore.RewardTransactions_CommitAll();
                Analytics.EndSessionEvent();
                Analytics.GameClose();
                SaveCloudNow();            
            }
            else
            {
                Analytics.StartSessionEvent();
                Analytics.GameOpen();
                Analytics.SendDeepLinks();
                ServerData.Invalidate();
                UserProfile.Invalidate();
                DailyBonusLoader.CheckAndShowDailyBonus();
                RennezaPromoStarter.StartRennezaPromoChecker();

                WindowsController.Instance.OpenWindowFromQueue();

                if(coreTime.LastGamePauseTimeoutSeconds > 180.0 && !StoreKitProvider.storeKit.isBusy())
                {
                    StoreKit.Instance.UpdateCardsData(Instance.CheckAndShowActions);
                }

                CheckVKSubscribes();

                CheckForHolidayStop();
            }
		}

        if (paused)
        {
            Log.Trace("CallWithSessionSync user.profile started...");
            var ans = BackEndRequest.CallWithSessionSync("user.profile",
                                         Utilities.GetNeedItemsJson(), null);
            Log.Trace("CallWithSessionSync user.profile data=" + ans);
        }
        else
        {
            updateCounter = 0;
        }
		
	}

    void OnApplicationFocus(bool focus)
    {
        Log.Trace("OnApplicationFocus(" + focus + ")");
    }

    public void CheckVKSubscribes()
    {
        VkontakteProvider vkProvider = Core.SocialManager.GetProvider<VkontakteProvider>();
        if (vkProvider != null && vkProvider.IsLogined)
        {
            vkProvider.CheckSubscribedOnGroup(VkontakteProvider.VKGroups.AquapolisSocialGroup, subscribed =>
            {
                if (subscribed)
                {
                    dataCore.questManager.JointToVKGroup(VkontakteProvider.GroupLinks[
                        VkontakteProvider.VKGroups.AquapolisSocialGroup]);
                }
            });

            vkProvider.CheckSubscribedOnGroup(VkontakteProvider.VKGroups.VkontakteGamesGroup, subscribed =>
            {
                if (subscribed)
                {
                    dataCore.questManager.JointToVKGroup(VkontakteProvider.GroupLinks[
                        VkontakteProvider.VKGroups.VkontakteGamesGroup]);
                }
            });
        }
    }

#if UNITY_EDITOR
    [DebugMenu("Unity player")]
    static void MakeUnPause()
    {
        instance.OnApplicationPause(false);
    }
#endif

    void OnApplicationQuit()
    {
        BeforeSceneOnApplicationQuit.FireSafe();

#if UNITY_EDITOR || UNITY_WEBPLAYER
        Application.CancelQuit();
        destroyPending = true;
#endif
        if(loadingComplete)
        {
            Time.timeScale = 0;
            if (GameState.active != null)
            {
                GameState.active.OnApplicationQuit();
            }

            if(dataCore != null && loadingComplete)
            {
                dataCore.RewardTransactions_CommitAll();
                Analytics.EndSessionEvent();
                Analytics.GameClose();
                SaveCloudNow();
            }
		}
    }

    public bool IsLoadSceneSheduled()
    {
        return ScheduledSceneLoadCtx.bEnabled;
    }

    public void SceduleLoadScene(string SceneName)
    {
        WindowsController.Instance.CloseAllWindows(false);
        WindowsController.EnqueueWithInitHandler<GUIWindow>(Prefabs.loading, a =>
        {
            ScheduledSceneLoadCtx.SceneName = SceneName;
            ScheduledSceneLoadCtx.bEnabled = true;
        });
    }

    public void PostCreate()
    {
        dataCore.PostCreate();
        render.PostCreate();

        // Once the store's cards have come, the offers that were running at the last quit are restored (their icons, the tools' window).
        StoreKit.Instance.UpdateCardsData(() => { Instance.CheckAndShowActions(); dataCore.promos.CheckSaved(); });

        DailyBonusLoader.CheckAndShowDailyBonus();
        
        Invoke("SetScreenSleepToDefault", 30.0f);
        Destroy(loadingPrefab);
        SceneEffectsRoot.SetActive(true);

        CheckMiniEventNotConsumed();
    }

    void CheckMiniEventNotConsumed()
    {
        var miniEvent = DataCore.Instance.miniEvent;
        if (miniEvent.notConsumedCount > 0)
        {
            Timer.Delay(this, 3.0f, () => GUIWndPackReceive.Show());
        }
    }

    private void SetScreenSleepToDefault()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public void CheckAndShowActions()
    {
        var today = DateTime.Today.Day;
		var lastShownDay = UnityEngine.PlayerPrefs.GetInt("ActionBankLastShownDay", Int32.MinValue);
        if(StoreKit.bankActionPresent && today != lastShownDay)
        {
            Timer.WaitWhile(this, () =>
            {
                if(WindowsController.Instance == null || !WindowsController.Instance.isWindowsControllerFree())
                    return true;

                GUIWndBank.ShowBank(CurrencyType.CURRENCY_RUBIES, false);
                UnityEngine.PlayerPrefs.SetInt("ActionBankLastShownDay", today);
                return false;
            });
        }
    }

    bool mWofFreeSpinPresent;


    void ProfileReceived(UserProfile profile)
    {        
        mWofFreeSpinPresent = profile.WheelOFJson != null;
        UpdateWofTile(mWofFreeSpinPresent);
        UpdateGemStoreButton();

        ProcessDeepLinks(profile);
        ActionDolphinPropose.ProfileReceived(profile);
        ActionDolphin.ProfileReceived(profile);

        foreach(var socialName in profile.socials.Keys)
        {
            var provider = Core.SocialManager.GetProvider(socialName);
            if(provider != null)
            {
                provider.UpdateServerRelation();
            }
        }
    }

    public void UpdateWofTile()
    {
        UpdateWofTile(mWofFreeSpinPresent);
    }

    void UpdateWofTile(bool isFreePresent)
    {
        bool iconApearingConditions = isFreePresent || DataVault.GetInt32("WOF_SPINS_COUNT", 0) > 0;

        bool isWofShown =
            dataCore != null &&
            dataCore.level >= 2 &&
            iconApearingConditions;

        bool isWofVisible = isWofShown || (dataCore != null && dataCore.level >= 7);

        var buildingsLayer =
            Render.Getlayer_Buildings();

        if(buildingsLayer != null)
        {
            var wofBuilding =
                buildingsLayer.FindFirstTile<TileBuilding>
                (tile => tile.Name == "quest_house23");

            if(wofBuilding != null)
            {
                if(dataCore.level < 5 || wofBuilding.ActiveBreakdown != null)
                {
                    wofBuilding.Level = 2;
                    wofBuilding.BuildState = BuildingState.PRODUCTION_BREAKDOWN;
                    return;
                }

                wofBuilding.Level = isWofVisible ? 1 : 0;
                wofBuilding.BuildState = isWofShown
                                             ? BuildingState.PRODUCTION_NORMAL
                                             : BuildingState.PRODUCTION_OFF;
            }
        }
    }

    public void UpdateGemStoreButton()
    {
        if(mainUIController != null)
        {
            mainUIController.SetGemShopButtonEffect(dataCore.gemStoreRefreshed);
        }
    }

    bool _ProcessDeepLinks_IsBusy = false;
    void ProcessDeepLinks(UserProfile profile)
    {
        if(_ProcessDeepLinks_IsBusy)
            return;

        _ProcessDeepLinks_IsBusy = true;

        var deepLinks = profile.deepLinkings.ToList();

        Action doNextAction = null;

        doNextAction = () =>
        {
            if(deepLinks.Count == 0)
            {
                _ProcessDeepLinks_IsBusy = false; // finished
                return;
            }

            deepLinks[0].action.Process(() =>
            {
                profile.acceptDeepLinking(new[]
                                          {
                                              deepLinks[0].id },
                                          () =>
                                          {
                                              deepLinks.RemoveAt(0);
                                              doNextAction();
                                          }, () =>
                                          {
                                              Log.Write("SceneControl", "ProcessDeepLinks() terminated by error");
                                              _ProcessDeepLinks_IsBusy = false; // failed
                                          });
            });
        };

        doNextAction();
    }

    List<int> bonusIDs = new List<int>();
    public void CheckAndShowAdminAward(bool showLoading = false, Action<IList<IGameFriend>> onComplete = null)
    {
        var waitingOperation = new WaitingOperation(showLoading ? WaitingOperation.WAIT_SECONDS : 0);
        WindowsController.ShowLoading(showLoading, 
        ()=> { onComplete = null; waitingOperation.Cancel(); WindowsController.ShowLoading(false); });

        Action finishAction = () =>
        {
            waitingOperation.Finish();
            WindowsController.ShowLoading(false);
        };
        Action onFail = () => { finishAction(); onComplete.Fire(null); };
        UserProfile.Request(profile =>
        {
            var bonuses = profile.systemBonuses;
            waitingOperation.RunNext(()=>
            {
                Action<GUIWindow> callother = a => CheckAndShowAdminAward(showLoading, onComplete);
                for (var i = 0; i < bonuses.Count; i++)
                {
                    var bonus = bonuses[i];
                    if (bonusIDs.Contains(bonus.id))
                    {
                        continue;
                    }
                    bonusIDs.Add(bonus.id);
                    var reward = AdminAwardData.FromSystemBonus(bonus);
                    if (reward != null)
                    {
                        GUIWndAdminAward.ShowSystemBonus(bonus.message, new[] {bonus.id}, reward, i == bonuses.Count - 1 ? callother : null);
                    }
                }

                if (bonuses.Count > 0)
                {
                    finishAction();
                }
                else
                {
                    waitingOperation.RunNext(() =>
                    {
                        GameFriendsManager.GetGameFriends(friends =>
                        {
                            waitingOperation.RunNext(() =>
                            {
                                finishAction();
                                onComplete.Fire(friends);
                            }, false);
                        }, onFail);
                    }, false);
                }
            }, false);
        }, onFail, false);
    }

    public Vector2 PixelsToUV (Vector2 xy)
    {
        Vector3 input = new Vector3(xy.x, xy.y, 0);
        Vector3 output = this.GetComponent<Camera>().ScreenToWorldPoint(input);
        return new Vector2(output.x, output.y);
    }
    
    public Vector2 PixelsToGUIUV (Vector2 xy)
    {
        Vector3 input = new Vector3(xy.x, xy.y, 0);
        Vector3 output = guiCamera.ScreenToWorldPoint(input);
        return new Vector2(output.x, output.y);
    }
    
    public void ShowedGUIWindow()
    {
        if(!isSavedCamPosZoom)
        {
            savedCamPos = this.GetComponent<Camera>().transform.position;
            savedZoom = this.GetComponent<Camera>().orthographicSize;
            mCameraController.Zoom(cameraSize);
            isSavedCamPosZoom = true;
        }
    }
    
    public void ClosedAllGUIWindow()
    {
        if(isSavedCamPosZoom)
        {
            this.GetComponent<Camera>().transform.position = savedCamPos;
            this.GetComponent<Camera>().orthographicSize = savedZoom;
            mCameraController.CalculateScrollLimits();
            isSavedCamPosZoom = false;
        }
    }
    
    public void MoveCamera()
    {   
        if(!WindowsController.Instance.isWindowsControllerFree())
        {
            return;
        }

        if(!isCameraMoved)
        {
            Vector2 delta = touchPos - startTouchPos;
            if(Mathf.Abs(delta.x) > allowTouchDelta.x ||
               Mathf.Abs(delta.y) > allowTouchDelta.y)
            {
                isCameraMoved = true;
            }
        }
        
        Vector2 cameraDelta = PixelsToUV(prevTouchPos) - touchPosUV;
        mCameraController.Move(mTransform.localPosition + new Vector3(cameraDelta.x, cameraDelta.y, 0f));
    }
    
    public void MoveCamToPosition(Vector2 position, float duration = 0.0f)
    {
        mCameraController.Move(position, duration);
	}
    
    public void MoveCamToBuilding(ITileBuilding building, float duration = 0.0f, bool zoom = false)
    {
        float buildingHeight = (building.Size.x + building.Size.y) * (AqGameMap.GameMapToWorld(Vector2.one) - AqGameMap.GameMapToWorld(Vector2.zero)).y / 4;
        Vector2 destinationPosition = new Vector2(building.Transform.position.x, building.Transform.position.y + (building.baloon.position.y - buildingHeight)/2 + buildingHeight);
        if (zoom)
        {
            mCameraController.MoveAndZoom(destinationPosition, building.baloon.position.y - buildingHeight, duration);
        }
        else
        {
            mCameraController.Move(destinationPosition, duration);
        }
    }
    
    private void ShowNews()
    {
        NewsProcessor.RetrieveNews(true);
    }
    
    private void ShowCollections()
    {
        WindowsController.EnqueueWindow(Prefabs.WndBigStorage, GUIWndBigStorage.TabType.ToolsStorage);
    }
    
    private void ShowStorage()
    {
        if(render.currentArrow != null && render.currentArrow.transform.parent == UIController.GetStorageBtn().transform)
        {
            GUIWndBigStorage.ShowProductWndQuest();
            return;
        }
        
        WindowsController.EnqueueWindow(Prefabs.WndBigStorage);
    }
    
    public void ShowTechnologyTree()
    {
        GUIWndAchievements.ShowTechnologieWindow();
    }
    
    public void ShowBuffsList()
    {
        WindowsController.EnqueueWindow(Prefabs.WndComingSoon);
    }

    public void ShowWndWOF()
    {
        GUIWndWOF.ShowWindow();
    }
    
    public void ShowGemStore()
    {
        GUIWndGemStore.ShowWindow();
    }

    public void DoSnapShot()
    {
        StartCoroutine(GUIWndSnapShot.DoSnapShot());
    }

    #region Social

    [DebugMenu("Social")]
    public void PostScreenshotFB()
    {
        bool isFBLogined = Core.SocialManager.IsProviderEnabled<FacebookProvider>();
        if(isFBLogined)
        {
            CoroutineHelper.StartCoroutineWrapper(PostScreenShotEnumerator());
        }
        else
        {
            var fbProvider = Core.SocialManager.GetProvider<FacebookProvider>();
            Core.SocialRelationService.Login(fbProvider, (isOk) =>
            {
                CoroutineHelper.StartCoroutineWrapper(PostScreenShotEnumerator());
            });
        }
    }

    IEnumerator PostScreenShotEnumerator()
    {
        yield return new WaitForEndOfFrame();
    
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        byte[] screenshot = tex.EncodeToPNG();
        
        var wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, "AquapolisCityScreenshot.png");
        wwwForm.AddField("message", "herp derp.  I did a thing!  Did I do this right?");
        Facebook.Unity.FB.API("me/photos", Facebook.Unity.HttpMethod.POST, result => 
        {
        }, wwwForm);
    }
    
    #endregion  //Social
    
    #region Holiday

    public void ShowHolidayShop()
    {
        if(HolidayEvent.isStarted)
            WindowsController.EnqueueWindow(Prefabs.WndEventShop);
        else
            GUIErrorPopup.Show("holiday_event_is_over");
    }

    #endregion  //Holiday

    public void ShowFbActionIcon()
    {
        if(DataCore.Instance.level >= 3 && UnityEngine.PlayerPrefs.GetInt("GUIFbActionShown", 0) == 0)
        {
            mainUIController.actionsIcons.AddItemWithName("GUIFbAction");
        }
    }

    public void ShowFriends()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable
           || !BackEndRequest.IsSessionIntialized
           || NetworkService.isServerMaintenance)
        {
            GUIErrorPopup.ShowLoadingError();
            return;
        }
        
        CheckAndShowAdminAward(true, a =>
        {
            WindowsController.ShowLoading(false);
            var laterQuest = DataCore.questCore.quests.Find(q => q.name == "l5q7");
            if(laterQuest != null && laterQuest.state == QuestManager.eState.NEW)
            {
                laterQuest.ShowTasksWindow();
            }
            else
            {
                if(!GUIWndSocialConnect.ShownEarlier
                   && dataCore.questManager.quests.Exists(q => q.name == "l5q7"))
                {
                    WindowsController.EnqueueWindow(Prefabs.wndSocialFriends, null, false,
                        wnd =>
                        {
                            GUIWndSocialConnect.ShownEarlier = true;
                            if(Core.SocialManager.GetProvider<VkontakteProvider>().IsLogined
                               || Core.SocialManager.GetProvider<FacebookProvider>().IsLogined)
                            {
                                return;
                            }

                            WindowsController.EnqueueWindow(Prefabs.wndSocialConnect);
                        });
                    return;
                }
                if(Core.SocialManager.GetProvider<VkontakteProvider>().IsLogined
                   || Core.SocialManager.GetProvider<FacebookProvider>().IsLogined
                   || GUIWndSocialConnect.ShownEarlier)
                {
                    WindowsController.EnqueueWindow(Prefabs.wndSocialFriends);
                    GUIWndSocialConnect.ShownEarlier = true;
                }
                else
                {
                    WindowsController.EnqueueWindow(Prefabs.wndSocialConnect);
                }
            }
        });
    }
    
    public void ShowFriendsHelp(bool viaLoading = false)
    {
    }
    
    public void ShowSettings()
    {
        WindowsController.EnqueueWindow(Prefabs.wndSettings);
    }
    
    public void ShowBuildDialog()
    {
        WindowsController.EnqueueWindow(Prefabs.WindowStore);
    }
    
    public void SoundOnOff()
    {
        audioManager.SoundEnabled = !audioManager.SoundEnabled;
    }
    
    public void ShowBank(string param)
    {
        var currencyType = CurrencyType.CURRENCY_RUBIES;
        if(param == "coins")
        {
            currencyType = CurrencyType.CURRENCY_COINS;
        }
        else if(param == "holiday")
        {
            if(HolidayEvent.canBuyCurrency)
                WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.HOLIDAY, 0), true);
            else
                GUIErrorPopup.Show("holiday_money_tip");
            return;
        }
        GUIWndBank.ShowBank( currencyType, true );
    }
    
    private void ShowFAQ()
    {
    }

    void UpdateShaderGlobals()
    {
        _CyclicTime += Time.deltaTime;
        if(_CyclicTime > 3600f)
        {
            _CyclicTime -= 3600f;
        }
        Shader.SetGlobalFloat("_CyclicTime", _CyclicTime);
    }

    public static bool IsBuildInComix(string comix_name)
    {
        var comix = (CGResourceLoader.Load("Comix") as GameObject).GetComponentInChildren<ShowInternalComix>();
        return comix != null && comix.buildInComixNames.Any(n => n == comix_name);
    }

    public static float userTimeout
    {
        get
        {
            if(Instance != null)
            {
                return Time.time - Instance._userLastActivityTime;
            }
            return 0f;
        }
    }

    void Update()
    {
        UpdateShaderGlobals();

        if(!loadingComplete)
            return;

        updateCounter++;

        if(ScheduledSceneLoadCtx.bEnabled)
        {
            DataCore.Instance.RewardTransactions_CommitAll();
            if((CGResourceLoader.Load(ScheduledSceneLoadCtx.SceneName) as GameObject) == null)
            {
                SaveState();
                WindowsController.Instance = null;
                UnityEngine.SceneManagement.SceneManager.LoadScene(ScheduledSceneLoadCtx.SceneName);
                return;
            }

            cameras = new List<Camera>();
            CrossfadeEffect.StartEffect(1f, () =>
            {
                foreach(var cam in Camera.allCameras)
                {
                    cameras.Add(cam);
                    cam.enabled = false;
                }
                var comix = Instantiate(CGResourceLoader.Load("Comix")) as GameObject;
                var scene = Instantiate(CGResourceLoader.Load(ScheduledSceneLoadCtx.SceneName)) as GameObject;
                scene.transform.parent = comix.transform;
                ScheduledSceneLoadCtx.bEnabled = false;
            });
            return;
        }

        GameState.active.OnUpdate();
        dataCore.Update();
        sceneTimers.Update();

        if(mouseOver != null)
        {
            mouseOver.Update();
        }

        float mouseScrollWheel = Input.GetAxis("Mouse ScrollWheel");
        if(mouseScrollWheel != 0f)
        {
            OnMouseWheel(mouseScrollWheel);
        }

        if(Input.GetKeyUp(KeyCode.Escape))
        {
            if(!DataCore.tutorialFinished)
            {
                tutorial.BackButtonPressed();
                return;
            }

            if(!windowsController.isWindowsControllerFree())
            {
                windowsController.BackWindow();
                return;
            }

            switch(dataCore.currentMode)
            {
                case DataCore.Mode.MOVE_BUILD:
                    ((GameStateMoveBuild)GameState.active).BackPressed();
                    return;
                case DataCore.Mode.EDIT_BUILD:
                    ((GameStateEditBuild)GameState.active).BackPressed();
                    return;
                case DataCore.Mode.EDIT_ROADS:
                    ((GameStateEditRoads)GameState.active).BackPressed();
                    return;
                case DataCore.Mode.NEW_BUILD:
                    ((GameStateNewBuild)GameState.active).BackPressed();
                    return;
                default:
                    WindowsController.EnqueueWindow(Prefabs.GUIWndExitFromGameConfirmation);
                    return;
            }
        }

        if(Input.touches.Length > 1 && !menu.Scrolling)
        {
            _userLastActivityTime = Time.time;
            prevTouchPos = touchPos;
            Touch touch0 = Input.touches[0];
            Touch touch1 = Input.touches[1];
            touchPos = new Vector2((touch0.position.x + touch1.position.x) / 2f, (touch0.position.y + touch1.position.y) / 2f);
            touchPosUV = PixelsToGUIUV(touchPos);
            if(isMultiTouch)
            {
                OnMultiTouch();
            }
            isMultiTouch = true;
            isJustMultiTouched = true;
            return;
        }

        if(iPhoneToMouse.touchCount > 0 && !isMultiTouch)
        {
            _userLastActivityTime = Time.time;
            prevTouchPos = touchPos;
            iPhoneToMouse.pos touch = iPhoneToMouse.GetTouch(0);
            touchPos = touch.position;
            touchPosUV = PixelsToUV(touchPos);
            touchPosGUIUV = PixelsToGUIUV(touchPos);

            switch(touch.phase)
            {
                case iPhoneTouchPhase.Began:
                    OnTouchBegan(touchPos);
                    break;
                case iPhoneTouchPhase.Moved:
                    OnTouchMoved(touchPos);
                    break;
                case iPhoneTouchPhase.Ended:
                    OnTouchEnded(touchPos);
                    break;
            }
        }

        if(iPhoneToMouse.touchCount == 0)
        {
            isJustMultiTouched = false;
            isMultiTouch = false;
        }

        if(Screen.width != mLastScreenWidth || Screen.height != mLastScreenHeight)
        {
            mLastScreenWidth = Screen.width;
            mLastScreenHeight = Screen.height;
            mCameraController.UpdatePositionBuyLimits();
            ScreenSizeChanged.Fire();
            menu.IssueScreenSizeChanged();
        }
    }

    public void ZoomPinch(float delta)
    {
        OnMouseWheel(delta);
    }

    void OnMouseWheel(float mouseScrollWheel)
    {
        if(!WindowsController.ProcessMouseWheel(mouseScrollWheel))
        {
            mCameraController.ZoomControl(mCameraController.currentZoom * (mouseScrollWheel > 0f ? -0.13043478f : 0.15f));
        }
    }

    void OnMultiTouch()
    {
        if(longTouch != null)
        {
            StopCoroutine(longTouch);
            if(goLongTap != null)
            {
                goLongTap.GetComponent<Animation>().Stop();
                goLongTap.SetActive(false);
            }
        }

        Touch touch0 = Input.touches[0];
        Touch touch1 = Input.touches[1];

        switch(dataCore.currentMode)
        {
            case DataCore.Mode.PLAY:
            case DataCore.Mode.NEW_BUILD:
            case DataCore.Mode.EDIT_BUILD:
            case DataCore.Mode.MOVE_BUILD:
            case DataCore.Mode.NEW_ROAD:
            case DataCore.Mode.EDIT_ROADS:
                if(!WindowsController.isAnyVisible)
                {
                    float currentDistance = (touch1.position - touch0.position).magnitude;
                    float previousDistance = ((touch1.position - touch1.deltaPosition) - (touch0.position - touch0.deltaPosition)).magnitude;
                    float distanceDelta = currentDistance - previousDistance;
                    if(distanceDelta != 0f)
                    {
                        float newSize = GetComponent<Camera>().orthographicSize - distanceDelta * zoomRate;
                        mCameraController.Zoom(newSize, 0f);
                    }
                }
                break;
        }
    }

    void OnTouchBegan(Vector2 touchPos)
    {
        Log.Write("SceneControl", "OnTouchBegin {0}; Input.mousePosition {1}; screen={2}x{3}", touchPos, Input.mousePosition, Screen.width, Screen.height);
        isCameraMoved = false;
        startTouchPos = touchPos;

        if(!menu.TouchBegin(touchPosUV, touchPosGUIUV))
        {
            if(GameState.active is GameStatePlay && DataCore.tutorialFinished)
            {
                longTouch = StartCoroutine(LongTouch());
            }
            GameState.active.OnTouchBegan(touchPos);
            mCameraController.StartMove(touchPos);
            _BeganTouchOnGameState = true;
        }
        else
        {
            _BeganTouchOnGameState = false;
        }

        if(mainUIController != null && mainUIController.guiQuestsScroll != null)
        {
            mainUIController.guiQuestsScroll.RestartHintService();
        }

        idleService.Reset();
    }

    void OnTouchMoved(Vector2 touchPos)
    {
        if((touchPos - startTouchPos).magnitude > cameraDeadZonePxls && longTouch != null)
        {
            StopCoroutine(longTouch);
            if(goLongTap != null)
            {
                goLongTap.GetComponent<Animation>().Stop();
                goLongTap.SetActive(false);
            }
        }

        if(!menu.TouchMove(touchPosUV, touchPosGUIUV))
        {
            GameState.active.OnTouchMoved(touchPos);
        }
    }

    void OnTouchEnded(Vector2 touchPos)
    {
        GameObject arrowBefore = Render.IsInitialized ? Render.Instance.currentArrow : null;

        if(longTouchEnded)
        {
            longTouchEnded = false;
            return;
        }

        if(longTouch != null)
        {
            StopCoroutine(longTouch);
            if(goLongTap != null)
            {
                goLongTap.GetComponent<Animation>().Stop();
                goLongTap.SetActive(false);
            }
            if(longTouchStarted)
            {
                longTouchStarted = false;
                return;
            }
        }

        bool handledByMenu = menu.TouchEnd(touchPosUV, touchPosGUIUV);

        Vector2 delta = touchPos - startTouchPos;
        if(Mathf.Abs(delta.x) < allowTouchDelta.x && Mathf.Abs(delta.y) < allowTouchDelta.y
           && _BeganTouchOnGameState && !handledByMenu && !isJustMultiTouched)
        {
            GameState.active.OnTouchEnded(touchPos);
            _BeganTouchOnGameState = false;
        }

        if(isCameraMoved)
        {
            MoveCamera();
            isCameraMoved = false;
            mCameraController.MakeCameraCoastRun();
            menu.UnselectButtons();
        }

        if(Render.IsInitialized && arrowBefore == Render.Instance.currentArrow)
        {
            Render.Instance.ClearArrows();
        }
    }

    IEnumerator LongTouch()
    {
        var selectedTile = Render.Getlayer_Buildings().TouchedTile(true) as ITileBuilding;
        if(selectedTile != null && selectedTile.IsAbleToMove)
        {
            yield return new WaitForSeconds(0.25f);

            if(iPhoneToMouse.touchCount == 0)
            {
                if(goLongTap != null)
                {
                    goLongTap.GetComponent<Animation>().Stop();
                    goLongTap.SetActive(false);
                }
                yield break;
            }

            if(goLongTap != null)
            {
                longTouchStarted = true;
                Vector3 animPos = Camera.main.WorldToScreenPoint(touchPosUV);
                animPos = guiCamera.ScreenToWorldPoint(animPos) + longTapAnimOffset;
                goLongTap.SetActive(true);
                goLongTap.transform.position = animPos;
                goLongTap.GetComponent<Animation>().Play();
            }

            yield return new WaitForSeconds(goLongTap != null ? goLongTap.GetComponent<Animation>().clip.length : 0.5f);

            if(iPhoneToMouse.touchCount == 0)
            {
                if(goLongTap != null)
                {
                    goLongTap.GetComponent<Animation>().Stop();
                    goLongTap.SetActive(false);
                }
                yield break;
            }

            if(goLongTap != null)
            {
                goLongTap.GetComponent<Animation>().Stop();
                goLongTap.SetActive(false);
            }

            longTouchStarted = false;
            longTouchEnded = true;
            mainUIController.EnableDisableEditMode();
            GameState.switchTo(new GameStateMoveBuild(selectedTile, true));
            GameState.active.OnTouchBegan(touchPos);
        }
    }

    void filterBuildingsCallback()
    {
        TileLayer layer = Render.Getlayer_Buildings();
        layer.transform.gameObject.SetActive(!layer.transform.gameObject.activeInHierarchy);
    }

    void filterTreeCallback()
    {
        TileLayer layer = Render.Getlayer_Ground();
        layer.transform.gameObject.SetActive(!layer.transform.gameObject.activeInHierarchy);
    }

    void filterPromCallback()
    {
        TileLayer layer = Render.Getlayer_Humans();
        layer.transform.gameObject.SetActive(!layer.transform.gameObject.activeInHierarchy);
    }

    void filterAllCallback()
    {
        TileLayer[] layers = Render.GetLayers();
        bool isActive = layers[0].transform.gameObject.activeInHierarchy;
        for(int i = 0; i < layers.Length; i++)
        {
            layers[i].transform.gameObject.SetActive(!isActive);
        }
    }
    
    [DebugMenu("Tools/Money")]
    public void ResetCoinsToZero()
    {
        DataCore.Instance.ResetCoinsToZero();
    }
    
    [DebugMenu("Tools/Money")]
    public void ResetRubiesToZero()
    {
        DataCore.Instance.ResetRubiesToZero();
    }
    
    [DebugMenu("Tools/Money")]
    public void ResetHolidayMoneyToZero()
    {
        DataCore.Instance.ResetHolidayMoneyToZero();
    }

    [DebugMenu("Tools/Money")]
    public void IncreaseCoins()
    {
        int sourceCoins = DataCore.Instance.coins * 2;
        DataCore.AddDebugCoins(sourceCoins > 0 ? sourceCoins : 1);
    }

    [DebugMenu("Tools/Money")]
    public void IncreaseRubies()
    {
        int sourceRubies = DataCore.Instance.rubies * 2;
        DataCore.AddDebugRubies(sourceRubies > 0 ? sourceRubies : 1);
    }
    
    [DebugMenu("Tools/Money")]
    public void IncreaseHolidayMoney()
    {
        int sourceMoney = DataCore.Instance.holidayMoney * 2;
        DataCore.AddDebugHolidayMoney(sourceMoney > 0 ? sourceMoney : 1);
    }
    
    [DebugMenu("Tools/Tracker", "AppsFlyerOneDollarPurchase")]
    void Tracker_AppsFlyerOneDollarPurchase()
    {
        AppsFlyerClient.TrackOneDollarPurchase();
    }

    [DebugMenu("Tools/Buildings")]
    private void BreakDownOneBuilding()
    {
        Render.Getlayer_Buildings().BreakDownOneBuilding();
    }

    [DebugMenu("Tools/Buildings")]
    private void MakeOneBuildingUnhappy()
    {
        Render.Getlayer_Buildings().MakeOneBuildingUnhappy();
    }

    [DebugMenu("Tools/Buildings")]
    private void AddGemToAnyBuildings()
    {
        Render.Getlayer_Buildings().AddGemToAnyBuildings();
    }


    [DebugMenu("Tools/Buildings")]
    void AddBuildingToStorage()
    {
        while(true)
        {
            string buildId;
            if(dataCore.buildData.Keys.ToArray().TryGetRandomElement(out buildId))
            {
                if((BuildingData.ObjectByName(buildId).BuildType == BuildingTypeEnum.BUSINESS
                    || BuildingData.ObjectByName(buildId).BuildType == BuildingTypeEnum.RESIDENCE
                    || BuildingData.ObjectByName(buildId).BuildType == BuildingTypeEnum.PRODUCTION
                    || BuildingData.ObjectByName(buildId).BuildType == BuildingTypeEnum.DECOR)
                && AqBuildingsManager.Instance.IsPrefabExist(buildId))
                {
                    DataCore.AddBuildingToStorage(buildId, 1, false);
                    break;
                }
            }
            else
            {
                break;
            }
        }
    }

    [DebugMenu("Tools/Buildings")]
    void BuildBaobabs()
    {
        StartCoroutine(CreateNBuildings("baobab_from_the_surface", int.MaxValue));
    }

    [DebugMenu("Tools/Buildings")]
    private bool GemsForceOff
    {
        get { return _GemsForceOff; }
        set { 
            _GemsForceOff = value;
            foreach(var tile in Render.Getlayer_Buildings().AllTiles.Where(t => t is TileBuilding)) {
                BuildingGemsEffect.UpdateEffect(tile as TileBuilding, _GemsForceOff);
            }
        }
    }
    [DebugMenu("Tools/Buildings")]
    private bool GemsAnimatorOff
    {
        get { return _GemsAnimatorOff; }
        set { 
            _GemsAnimatorOff = value;
            foreach(var tile in Render.Getlayer_Buildings().AllTiles.Where(t => t is TileBuilding)) {
                BuildingGemsEffect effect = tile.Transform.GetComponentInChildren<BuildingGemsEffect>();
                if(effect != null)
                {
                    Animator anim = effect.GetComponent<Animator>();
                    if(anim != null)
                        anim.enabled = !_GemsAnimatorOff;
                }
            }
        }
    }
    [DebugMenu("Tools/Buildings")]
    private bool GemsTrailOff
    {
        get { return _GemsTrailOff; }
        set { 
            _GemsTrailOff = value;
            foreach(var tile in Render.Getlayer_Buildings().AllTiles.Where(t => t is TileBuilding)) {
                BuildingGemsEffect effect = tile.Transform.GetComponentInChildren<BuildingGemsEffect>();
                if(effect != null)
                {
                    foreach(var t in effect.GetComponentsInChildren<Transform>(true).Where(t=> t.gameObject.name == "TrailFX").Select(t => t.gameObject)) {
                        t.SetActive(!_GemsTrailOff);
                    }
                }
            }

        }
    }
    
    [DebugMenu("Tools/Storage", "Add 10 products")]
    void DebugMenu_AddProducts()
    {
        DataCore.AddProductToStorage("wheat_lotus", 10);
    }
    
    [DebugMenu("Tools/Storage", "Fill storage", true)]
    void DebugMenu_FillStorage()
    {
        int toAdd = (int)dataCore.availibleStorageCells - dataCore.StorageCellsInUse();
        if(toAdd > 0){
            DataCore.AddProductToStorage("wheat_lotus", toAdd);
        }
    }
    readonly Dictionary<string,string> _DebugMenu_DeppLinking_Navigate_Promos = new Dictionary<string, string> {
        { "simpleWindow", "D2047F04-99AC-49CE-A31D-22F987BD7726" },
        { "windowWithImage", "7843E92C-EB70-4442-9F0B-B9685B715DA8" },
        { "bonus", "f4455e01-c1e1-441a-b871-bdac5183" },
    };
    string[] _DebugMenu_DeppLinking_Navigate_Promos_Keys = null;
    [DebugMenu("Mechanics/DeepLinking", "Navigate")]
    string[] DebugMenu_DeppLinking_Navigate(string value)
    {
        string promoHash;
        if(_DebugMenu_DeppLinking_Navigate_Promos.TryGetValue(value, out promoHash)) {
            DeepLinkAction.ActivateDeepLink(promoHash);
        }
        return DebugMenu_DeppLinking_Navigate_Promos_Keys;
    }
    string[] DebugMenu_DeppLinking_Navigate_Promos_Keys
    {
        get { if(_DebugMenu_DeppLinking_Navigate_Promos_Keys == null) {_DebugMenu_DeppLinking_Navigate_Promos_Keys = _DebugMenu_DeppLinking_Navigate_Promos.Keys.ToArray();} return _DebugMenu_DeppLinking_Navigate_Promos_Keys; }
    }

    IEnumerator CreateNBuildings(string buildName, int count = int.MaxValue)
    {
        yield return new WaitForEndOfFrame();

        TileLayerBuildings layer = Render.Getlayer_Buildings();
        
        Vector2 size = (Vector2)AqBuildingsManager.Instance.GetBuildingSize(buildName);
        
        Vector2 newPos = Utilities.FindFreePos(size);
        while(newPos != Utilities.InvalidFreePos)
        {
            ITileBuilding selectedTile = TileBuilding.Factory.CreateTest(buildName, newPos);
            
            Utilities.ClearSpaceFor(selectedTile);
            
            layer.AddTile(selectedTile);
            
            dataCore.AddTile (selectedTile);
            selectedTile.StartConstructing();
            
            newPos = Utilities.FindFreePos(size);
            yield return new WaitForEndOfFrame();

            if(count-- <= 0)
                break;
        }
    }
    
    #region API for init scene content

    static IStateLoadContext mLoadOnceContext;

    internal static void SetLoadOnceContextEmpty()
    {
        SetLoadOnceContext(StateLoadContext.Empty);
    }

    internal static IStateLoadContext PeekLoadOnceContextSet()
    {
        return mLoadOnceContext;
    }

    internal static void SetLoadOnceContext( IStateLoadContext context )
    {
        mLoadOnceContext = context;
    }

    internal static IStateLoadContext GetLoadOnceContext()
    {
        var ctx = mLoadOnceContext;
        mLoadOnceContext = null;
        return ctx;
    }

    #endregion

    public void ToggleScreenOnOff(string arg)
    {
        bool show = arg == "ON";
        
        Log.Write("ScreenState", "Screen " + arg);
        if (show)
        {
            if (GoogleStore.Initialized)
            {
                GoogleStore.Reset(null, null);
            }
            
        }
        else
        {
        }
    }
}
