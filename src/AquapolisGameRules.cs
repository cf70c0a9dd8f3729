// The game's start-up rules: sets up the framework, loads config, texts and data, loads or starts the city and ends the loading screen.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ALNOMEX;

public class AquapolisGameRules : GameRules
{
    public static class GameMode { public const DataCore.Mode city = DataCore.Mode.PLAY; }

    // True from the start until the city is loaded and playable.
    public static bool isLoading = true;
    // True until the post-load processing (OnGameplayStarted) has run.
    public static bool waitForPostLoadingFinished = true;
    // Overrides what the VK SDK reports about a catalog install when set.
    public static bool? forceVKCatalog;

    const string ConfigAsset = "Config";
    const string AchievementsAsset = "Achievements";
    const string GameFlowAsset = "GameFlow";
    const string SpriteCollectionsFolder = "SpriteCollections";

    static Hashtable sConfig;
    static CoalescedConfig sCoalescedConfig;
    static bool sListenersStarted;

    public override void SetupFramework()
    {
        isLoading = true;
        waitForPostLoadingFinished = true;
        StartupLogger.Log("rules.SetupFramework");
        // The scene's buttons join the menu from their Start, which runs beside SceneControl.Start that calls this.
        if (SceneControl.Instance != null)
            SceneControl.Instance.menu = new CCMenu();

        Core.UseTaskManager();
        Core.UseSocialManager();
        Core.UseVideoAdManager();
        Core.UseGameFlow();

        AddSocialProvider(new VkontakteProvider(), new SocialActivityProviderVK());
        AddSocialProvider(new OdnoklassnikiProvider(), new SocialActivityProviderOK());
        AddSocialProvider(new FacebookProvider(), new SocialActivityProviderFB());
        AddSocialProvider(new GooglePlayGamesProvider());
        AddSocialProvider(new GameCenterProvider());
        // The friends list merges these five by id (GameFriendsManager: fb, vk, ok, spil and stub, the player's own card).
        AddSocialProvider(new SpilGamesProvider());
        AddSocialProvider(new StubSocialProvider());
    }

    static void AddSocialProvider(SocialProvider provider, ISocialActivityProvider poster = null)
    {
        Core.SocialManager.AddProvider(provider);
        Core.SocialRelationService.AddProvider(provider);
        if (poster == null)
            return;
        // The posts that GameFlow's actions and the share buttons start by SocialActivityType, each posting the
        // server's card through this network.
        AddActivity<LevelUpActivity>(provider, SocialActivityType.LevelUp, poster);
        AddActivity<MainQuestCompleteActivity>(provider, SocialActivityType.MainQuestComplete, poster);
        AddActivity<NewBuildingCompleteActivity>(provider, SocialActivityType.NewBuildingComplete, poster);
        AddActivity<ProductionBuildingCompleteActivity>(provider, SocialActivityType.ProductionBuildingComplete, poster);
        AddActivity<TechResearchCompleteActivity>(provider, SocialActivityType.TechResearchComplete, poster);
        AddActivity<AskFriendsRepairBuildActivity>(provider, SocialActivityType.AskFriendsRepairBuild, poster);
        AddActivity<ShareRepairedBuildActivity>(provider, SocialActivityType.ShareRepairedBuild, poster);
        AddActivity<WOFActivity>(provider, SocialActivityType.WheelOfFortune, poster);
        AddActivity<BuildingUpgradeActivity>(provider, SocialActivityType.BuildingUpgrade, poster);
    }

    static void AddActivity<T>(SocialProvider provider, SocialActivityType type, ISocialActivityProvider poster) where T : BaseSocialActivity
    {
        provider.AddActivity((uint)type, CreateInstance<T>().Setup(poster));
    }

    public override IEnumerator InitializeFramework()
    {
        StartupLogger.Log("rules.InitializeFramework");

        sCoalescedConfig = new CoalescedConfig();
        sCoalescedConfig.Init();
        sConfig = new Hashtable();
        TextAsset config = AssetBundleLoader.LoadTextAsset(ConfigAsset);
        if (config != null)
            PListManager.ParsePListFileFromText(config.text, ref sConfig);
        else
            Log.Error("Asset with name \"{0}\" doesn't exists", ConfigAsset);
        SetLoadingPercents(20f);
        yield return null;

        // The first use loads the CSVs of the saved (or system) language.
        Log.Write("Rules", "Language: {0}", Localize.Instance.CurrentLanguage);
        SetLoadingPercents(25f);
        yield return null;

        TextAsset gameFlow = AssetBundleLoader.ContainsAsset(GameFlowAsset) ? AssetBundleLoader.LoadTextAsset(GameFlowAsset) : null;
        if (gameFlow != null)
            Core.GameFlow.LoadFromAsset(gameFlow);
        else
            Log.Error("Asset with name \"{0}\" doesn't exists", GameFlowAsset);
        SetLoadingPercents(30f);
        yield return null;
    }

    public override IEnumerator InitializeGameplay()
    {
        isLoading = true;
        waitForPostLoadingFinished = true;
        StartupLogger.Log("rules.InitializeGameplay");

        SceneControl scene = SceneControl.Instance;
        var dataCore = new DataCore();
        dataCore.LoadConfig(sConfig ?? new Hashtable());
        scene.dataCore = dataCore;
        scene.genericConfig = new GenericConfig();
        scene.windowsController = WindowsController.Instance;
        scene.audioManager = PersistentGameObject.GetOrAddComponent<AudioManager>();
        scene.menu = scene.menu ?? new CCMenu();
        // The HUD waits inactive in the scene (it reads the DataCore from its Awake on): it is found and shown now.
        UIController[] huds = Resources.FindObjectsOfTypeAll<UIController>();
        scene.mainUIController = huds.Length > 0 ? huds[0] : null;
        if (scene.mainUIController != null)
            scene.mainUIController.gameObject.SetActive(true);

        Render.InitInstance();
        scene.render = Render.Instance;
        scene.render.Init();
        // The city's sprite collections ship with the build: each is handed to the render and to the DataCore's sprite lookup.
        foreach (tk2dSpriteCollectionData collection in Resources.LoadAll<tk2dSpriteCollectionData>(SpriteCollectionsFolder))
            scene.assetBundlemanager_OnSpriteCollectionAdd(collection.name, collection);
        scene.InitAllCameras();
        SetLoadingPercents(35f);
        yield return null;

        // A context set for this load (debug load, cloud save, new game) wins over the local save;
        // without either the city starts new.
        IStateLoadContext context = SceneControl.GetLoadOnceContext() ?? StateLoadContext.GetLocalSave();
        bool newGame = context == null || context is EmptyStateLoadContext;
        Log.Write("Rules", "Load state, new game: {0}", newGame);

        float percents = 35f;
        foreach (object step in scene.LoadStateRoutine(context))
        {
            percents = Mathf.Min(90f, percents + 1f);
            SetLoadingPercents(percents);
            yield return step;
        }
        // The achievements read their progress from the loaded save's vault (each key keeps what it read first).
        if (AssetBundleLoader.ContainsAsset(AchievementsAsset))
            Achievements.Init();
        else
            Log.Error("Asset with name \"{0}\" doesn't exists", AchievementsAsset);
        // A city past its tutorial posts its events, as it did from the tutorial's end on.
        if (DataCore.tutorialFinished)
            Core.OnTutorialFinished();
        // The hidden buildings' texts replay the events that the loaded city has met (its quests, buildings and land).
        if (dataCore.configCustom != null)
            dataCore.hiddenBuildingsTextObserver = new HiddenBuildingsTextObserver(dataCore.configCustom.hiddenBuildings);
        // The config diff is applied to the first loaded save only: the next save already holds it.
        if (!newGame && sCoalescedConfig != null)
        {
            sCoalescedConfig.ProcessConfigDiff(dataCore);
            sCoalescedConfig = null;
        }

        // Finishes the scene for both ways in: ends the loading prefab, turns scene effects on,
        // refreshes the HUD counters and adds due quests.
        scene.PostCreate();
        SetLoadingPercents(95f);
        // The developer menu (debug builds) on this scene's camera, with the items of these classes and objects; a reload of
        // the level builds a new scene, whose camera takes a new menu.
        if (Core.DebugMenu == null)
        {
            Core.UseDebugMenu();
            Core.DebugMenu.Initialize(new object[] { scene, dataCore.promos, Localize.Instance, typeof(HolidayEvent), typeof(SocialRelation),
                typeof(GemsData), typeof(Tracker), typeof(CloudMessaging), typeof(GameFriendsManager), typeof(MacroClass),
                typeof(GoogleAdWordsBinding), typeof(SavesDebugMenu), typeof(SecretLaboratoryDebugMenu), typeof(GooglePlayGamesProvider),
                typeof(SelnoMex.Test.DolphinActionTest), typeof(SaveFixManager), typeof(WatchKit.WatchKitDebugMenu), typeof(Toast),
                typeof(GameStateEditTerritoryBillboards), typeof(Achievements) });
        }

        scene.loadingComplete = true;
        isLoading = false;
        scene.StartCoroutine(scene.CheckAndAddXpRoutine());
        scene.StartCoroutine(GrowFlowersRoutine(dataCore));
        GameState.switchTo(new GameStatePlay());
        // Play starts with the play interface: the HUD's Awake hides the map's switches (edit, roads, grid) until then.
        scene.mainUIController.ShowMainInterface(true, DataCore.Mode.PLAY);

        SetLoadingPercents(100f);
        if (SceneLoading.instance != null)
            SceneLoading.instance.Disapear();
        StartupLogger.Log("rules.InitializeGameplay done");
    }

    public override void OnGameplayStarted()
    {
        // The listener polls for the rest of the session, so it is started once.
        if (!sListenersStarted)
        {
            sListenersStarted = true;
            TutorialOnlineListener.Init();
            // The counters that the server's answers carry (friends' helps) are applied from here on.
            ServerCounters.Init();
        }
        // The server's news of this start (shown once the tutorial is over).
        NewsProcessor.RetrieveNews();
        // The territory banners listen for the start of play (SceneControl says when it stops).
        TerritoryBannerVisuals.Init();
        // The companion watch: its screens are posted at each save.
        WatchKit.AquapolisWatchKit.Init();
        GlobalMessenger.Broadcast("GamePlayStarted");
        waitForPostLoadingFinished = false;
        StartupLogger.Log("rules.OnGameplayStarted");
    }

    // Flowers grow on free land: one of each flower building a period (FLOWER_GENERATION_TIMER_SECONDS_PERIOD), the periods
    // that passed while the game was closed too, at most FLOWER_GENERATION_MAX_DAYS_TIMEOUT days of them.
    static IEnumerator GrowFlowersRoutine(DataCore dataCore)
    {
        const string LastGrowth = "flowers.lastGrowth";
        int period = dataCore.FLOWER_GENERATION_TIMER_SECONDS_PERIOD;
        var flowers = new List<string>();
        foreach (BuildingData b in dataCore.buildData.Values)
            if (b.BuildType == BuildingTypeEnum.SERVICE && b.Name.ToLower().Contains("flower_"))
                flowers.Add(b.Name);
        if (period <= 0 || flowers.Count == 0)
            yield break;
        GenericConfig config = SceneControl.Instance.genericConfig;
        while (true)
        {
            long last;
            System.DateTime now = System.DateTime.UtcNow;
            if (!long.TryParse(config[LastGrowth, string.Empty], out last))
                last = now.Ticks;
            double seconds = (now - new System.DateTime(last, System.DateTimeKind.Utc)).TotalSeconds;
            int due = (int)System.Math.Min(seconds / period, dataCore.FLOWER_GENERATION_MAX_DAYS_TIMEOUT * 86400.0 / period);
            var keysBySize = new Dictionary<Vector2, List<string>>();
            for (int i = 0; i < due; i++)
                foreach (string name in flowers)
                {
                    Vector2dInt size = AqBuildingsManager.Instance.GetBuildingSize(name);
                    var at = new Vector2(size.x, size.y);
                    if (!keysBySize.ContainsKey(at))
                        keysBySize[at] = new List<string>();
                    keysBySize[at].Add(name);
                }
            Render.Instance.CreateFlowersGarbage(keysBySize);
            config[LastGrowth] = (due > 0 ? now.Ticks : last).ToString();
            yield return new WaitForSeconds(due > 0 ? period : period - (float)seconds);
        }
    }

    static void SetLoadingPercents(float percents)
    {
        if (SceneLoading.instance != null)
            SceneLoading.instance.UpdatePercents(percents);
    }
}
