// The game's central model: the player's money, experience and level, the map fill, the storages, the config records and the save.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALNOMEX;
using UnityEngine;

public class DataCore
{
    /// <summary>
    /// World, NORMAL and EDITOR are aliases with the same value as PLAY. They compare equal to it,
    /// and a switch cannot list PLAY together with any of them as separate cases.
    /// </summary>
    public enum Mode { NONE, PLAY, NEW_BUILD, EDIT_BUILD, MOVE_BUILD, NEW_ROAD, EDIT_ROADS, EDIT_TERRITORY, World = PLAY, NORMAL = PLAY, EDITOR = PLAY }
    /// <summary>
    /// eModes.NORMAL is the same value as Mode.PLAY.
    /// </summary>
    public static class eModes { public const Mode NORMAL = Mode.PLAY; }

    public enum Layer { GROUND, BUILDINGS, PICKUPS, HUMANS, AIR }

    public class LayerAttr
    {
        public readonly string ShortName, FriendlyName;
        public readonly float zDepth;
        public LayerAttr(string shortName, string friendlyName, float z) { ShortName = shortName; FriendlyName = friendlyName; zDepth = z; }
    }

    /// <summary>
    /// The z order differs from the enum order: AIR 10, PICKUPS 20, HUMANS 25, BUILDINGS 30, GROUND
    /// 40.
    /// </summary>
    public static readonly Dictionary<Layer, LayerAttr> LayerAttrs = new Dictionary<Layer, LayerAttr>
    {
        { Layer.GROUND, new LayerAttr("gr", "Ground", 40f) },
        { Layer.BUILDINGS, new LayerAttr("bl", "Buildings", 30f) },
        { Layer.PICKUPS, new LayerAttr("pk", "Pickups", 20f) },
        { Layer.HUMANS, new LayerAttr("hm", "Humans", 25f) },
        { Layer.AIR, new LayerAttr("ai", "Air", 10f) },
    };

    /// <summary>
    /// bought is set by BuyGemStone, which refuses an entry that is already bought, so each offer
    /// sells once.
    /// </summary>
    public class GemStoreEntry
    {
        public GemStone stone;
        public bool bought;
        public GemStoreEntry(GemStone stone, bool bought = false) { this.stone = stone; this.bought = bought; }
    }

    /// <summary>
    /// One step of the storage upgrades: nCells is added to the capacity, and the price is in
    /// rubies or in coins.
    /// </summary>
    public class StorageUpgradeItem
    {
        public int nCells;
        public bool isPriceInRubies;
        public int nPrice;
        public StorageUpgradeItem(int cells, bool inRubies, int price) { nCells = cells; isPriceInRubies = inRubies; nPrice = price; }
    }

    /// <summary>
    /// count is how many of the building are held. newCount counts those still marked as new, and
    /// TakeBuildingFromStorage keeps it no higher than count.
    /// </summary>
    public class BuildingStorageEntry
    {
        public string buildName;
        public int count;
        public int newCount;
    }

    /// <summary>
    /// A list searched by name in linear time. ContainsKey is true only while a matching entry has
    /// a positive count. The indexer returns the first matching entry's count, or 0 when there is
    /// none.
    /// </summary>
    public class BuildingStorage : List<BuildingStorageEntry>
    {
        public bool ContainsKey(string name) { return Exists(e => e.buildName == name && e.count > 0); }
        public int this[string name] { get { var e = Find(x => x.buildName == name); return e == null ? 0 : e.count; } }
    }

    // The "ConfigCustom" XML document: the save patch and the hidden buildings' texts.
    public class ConfigCustom
    {
        public ConfigCustomModel.SavePatch0Model savePathc0;
        public ConfigCustomModel.HiddenBuildings hiddenBuildings;
        public ConfigCustom(System.Security.SecurityElement doc)
        {
            savePathc0 = new ConfigCustomModel.SavePatch0Model(doc);
            hiddenBuildings = new ConfigCustomModel.HiddenBuildings(doc);
        }
    }

    // What a sale brings: count is the coins (GUIWndAutoQuestComplete sums it as the products' sale price), sold the items taken.
    public class SellResult
    {
        public int count;
        public int sold;
    }

    /// <summary>
    /// The map is 100 by 100 cells; cell (x, y) is tilesFill[y * 100 + x].
    /// </summary>
    public const int MAP_SIZE = 100;
    public const int SECONDS_IN_DAY = 24 * 60 * 60;
    public const int MAX_SHOW_GEMS = 6;
    /// <summary>
    /// Number of offers that each gem store refresh creates.
    /// </summary>
    const int GEM_STORE_SIZE = 6;

    /// <summary>
    /// Set by the constructor, so the most recently constructed DataCore is the one that static
    /// code reaches.
    /// </summary>
    public static DataCore Instance { get; private set; }
    public static bool isDataCoreCreated() { return Instance != null; }
    /// <summary>
    /// Stops the quests and clears Instance and AllDataIsActual. The other static fields keep their
    /// values.
    /// </summary>
    public static void ShutdownInstance()
    {
        if (Instance != null && Instance.questManager != null)
            Instance.questManager.Shutdown();
        Instance = null;
        AllDataIsActual = false;
    }

    // Static state that the code reads through the class.
    public static bool tutorialFinished;
    public static bool tutorialButtonsLocked;
    // True once the model's state is created or loaded, false again when it shuts down.
    public static bool AllDataIsActual;
    public static bool isPayer;
    public static bool isTester;
    public static event Action<bool> ApplicationPaused;
    public static bool PlayerMadeLoginToGPGS, PlayerMadeLoginToVK, PlayerMadeLoginToKakao;
    /// <summary>
    /// The rates start at these defaults and change only through SetMoneyExchangeValues.
    /// </summary>
    public static int RubiesToCoins = 100;
    public static string questBeforeRating;
    public static int HolidayToCoins = 10;
    public static int HolidayToRubies = 1;
    public static Tutorials tutorials;
    public static QuestManager questCore { get { return Instance == null ? null : Instance.questManager; } }

    /// <summary>
    /// Only positive arguments replace a rate: (0, 20, -1) changes HolidayToCoins to 20 and leaves
    /// the other two rates as they were.
    /// </summary>
    public static void SetMoneyExchangeValues(int coinsPerRuby, int coinsPerHolidayToken, int rubiesPerHolidayToken)
    {
        if (coinsPerRuby > 0) RubiesToCoins = coinsPerRuby;
        if (coinsPerHolidayToken > 0) HolidayToCoins = coinsPerHolidayToken;
        if (rubiesPerHolidayToken > 0) HolidayToRubies = rubiesPerHolidayToken;
    }

    public static void MarkPlayerAsPayer() { isPayer = true; }

    // The player's figures; negative money means "not set yet" (SettingData fills in the defaults).
    public int coins = -1;
    public int rubies = -1;
    public int holidayMoney = -1;
    public int wheelSpins;
    public int xp;
    public int level = 1;
    // The city's ecology: a change reaches the quests before it is kept (QuestManager.ReachEcology takes the difference from
    // the value kept until then), then the HUD's label.
    public int ecology
    {
        get { return mEcology; }
        set
        {
            if (questManager != null) questManager.ReachEcology(value);
            mEcology = value;
            // The label is refreshed only while Render and the scene's main UI exist. During an
            // early load the value is stored without any display.
            if (Render.IsInitialized && SceneControl.Instance != null && SceneControl.Instance.mainUIController != null) Render.Instance.UpdateLblEcology();
        }
    }
    /// <summary>
    /// Starts at -1, so isLowEcology is true until a value is set.
    /// </summary>
    int mEcology = -1;
    public int happiness;
    public bool playerBoughtRubies;
    public bool playerUsedRubiesAfterBought;
    public Mode currentMode = Mode.PLAY;
    public DateTime RemindHelpStamp = DateTime.MinValue;
    public Contract Contract;
    /// <summary>
    /// Builds a new snapshot with the current UTC time on every read.
    /// </summary>
    public SaveInfo saveInfo { get { return new SaveInfo(DateTime.UtcNow, level, coins, rubies, xp); } }

    public event Action LevelUp;
    public event Action<MoneyType> MoneyChanged;
    public event Action<string, int> CollectionStorageChanged;
    public event Action GemsAvailabilityUpdated;

    // Config records.
    public Dictionary<string, BuildingData> buildData = new Dictionary<string, BuildingData>();
    /// <summary>
    /// All buildings sorted by Id. ProvideHolidayBuilding's index counts in this order.
    /// </summary>
    public List<BuildingData> orderedBuildData = new List<BuildingData>();
    public Dictionary<string, ProductData> productData = new Dictionary<string, ProductData>();
    public Dictionary<string, CollectionData> collectionData = new Dictionary<string, CollectionData>();
    public Dictionary<string, DialogData> dialogData = new Dictionary<string, DialogData>();
    public Dictionary<string, TechnologyData> technologyData = new Dictionary<string, TechnologyData>();
    public Dictionary<string, BuffData> buffData = new Dictionary<string, BuffData>();
    public Dictionary<string, BreakdownData> breakdownData = new Dictionary<string, BreakdownData>();
    public Dictionary<string, QuestBuildingData> hiddenBuildData = new Dictionary<string, QuestBuildingData>();
    public Dictionary<int, TerritoryData> territories = new Dictionary<int, TerritoryData>();
    public List<int> territoriesNearInitialSpot = new List<int>();
    public List<int> levelsXP = new List<int>();
    public List<int> levelsCoinsRewards = new List<int>();
    public List<int> levelsRubiesRewards = new List<int>();
    public List<int> daylyRewards = new List<int>();
    public int[] productionMiniQuestsPerLevel = new int[0];
    public List<StorageUpgradeItem> storageUpgradeItems = new List<StorageUpgradeItem>();
    public Dictionary<TaskData.eTaskType, int> questTaskRepeatTimes = new Dictionary<TaskData.eTaskType, int>();
    /// <summary>
    /// Sprite name to its collection, and sprite name to its index in that collection's
    /// definitions; both are filled by AddSpriteCollection.
    /// </summary>
    public Dictionary<string, tk2dSpriteCollectionData> bImagesSCDictionary = new Dictionary<string, tk2dSpriteCollectionData>();
    public Dictionary<string, int> bImagesSpriteIdsDictionary = new Dictionary<string, int>();
    public ConfigCustom configCustom;
    public HiddenBuildingsTextObserver hiddenBuildingsTextObserver;
    /// <summary>
    /// A new dictionary with the current values on every read, so holding it does not track later
    /// changes.
    /// </summary>
    public Dictionary<string, object> hiddenBuildingLocaleParams
    {
        get { return new Dictionary<string, object> { { "level", level }, { "coins", coins }, { "rubies", rubies }, { "holidayMoney", holidayMoney } }; }
    }
    /// <summary>
    /// -1 when the config has no building named "Road".
    /// </summary>
    public int roadId { get { BuildingData road; return buildData.TryGetValue("Road", out road) ? road.Id : -1; } }

    // Balance values (SettingData.Init).
    public int FLOWER_GENERATION_TIMER_SECONDS_PERIOD, FLOWER_GENERATION_MAX_DAYS_TIMEOUT;
    public float collectionDropFactor = 1f;
    public int aqMaxSeconds;
    public float aqSellDropFactor, aqProfitFromBusinessDropFactor, aqHappyMaxDropFactor, aqHappyAnyDropFactor,
        aqDestroyGarbageDropFactor, aqCollectFlowersDropFactor, aqClickDropFactor, aqUpgradeHouseDropFactor, aqMQUnusedProduction,
        aqEcoBeautyDropFactor, aqEcoProgressDropFactor, aqEcoPerfectDropFactor, aqEcoCleanupDropFactor, aqEcoDisasterDropFactor;
    public int aqMQUnusedProductionMinimalProductPrice, aqMQUnusedProductionMinutesSinceLastProduct;
    public float happinessBalanceFactor = 10f, happinessBalanceFactorAfterFirstUnhappy = 3f;
    public int secondsAssumeBuildingIdle;
    public int cancelMiniQuestRubies = 1;
    public int regenMiniQuestWaitMinutes = 5;
    public float productionQuestTimeMultiplier = 3f;
    public int minBusinessBuildingLevel = 1;
    public bool gemsOFF;
    public int gemsAvailLevel = 10;
    public int gemsMaxLevel = int.MaxValue;
    public int activeBreakdownLevel = 3;
    /// <summary>
    /// Below zero, which includes the -1 that ecology holds before it is first set.
    /// </summary>
    public bool isLowEcology { get { return ecology < 0; } }
    /// <summary>
    /// gemsMaxLevel plays no part here; only the switch and the level from gemsAvailLevel (10 by
    /// default) count.
    /// </summary>
    public bool isGemsAvailable { get { return !gemsOFF && level >= gemsAvailLevel; } }

    // Storages.
    public Inventory<string> productStorage = new Inventory<string>();
    public Dictionary<string, int> collectionStorage = new Dictionary<string, int>();
    public BuildingStorage buildingStorage = new BuildingStorage();
    /// <summary>
    /// Converted to and from int: Load assigns a read int, Save writes it as an int, and
    /// IsStorageFull compares it with an int.
    /// </summary>
    public EncodedInt32 availibleStorageCells;
    /// <summary>
    /// Starting capacity from which CurrentStorageUpgradeItemIndex counts the upgrades bought.
    /// </summary>
    public int availibleStorageCellsOnStart;
    /// <summary>
    /// A name leaves this list when the player places such a building (AddTile without initial) or
    /// through TestAndRemoveBuildingFromNewList.
    /// </summary>
    public List<string> newBuildingsKeys = new List<string>();
    /// <summary>
    /// Per-name count that AddAdditionalBuilding raises by one.
    /// </summary>
    public Dictionary<string, int> additionalBuildings = new Dictionary<string, int>();
    public List<GemStone> gemStonesStorage = new List<GemStone>();
    public List<GemStoreEntry> gemStoreData = new List<GemStoreEntry>();
    /// <summary>
    /// UTC date of the last refresh. MinValue makes the first periodic check refresh the store once
    /// gems are available.
    /// </summary>
    public DateTime gemStoreDay = DateTime.MinValue;
    /// <summary>
    /// Set on every refresh; nothing in this class clears it.
    /// </summary>
    public bool gemStoreRefreshed;
    // Property of the gem stone that the gems tutorial gives (a production one: the tutorial works on a production building).
    public GemsData.PropertyType gemStonePropertyTutor = GemsData.PropertyType.DecreaseProductionTime;

    // Game parts.
    public QuestManager questManager = new QuestManager();
    public Dictionary<string, Technology> technologies = new Dictionary<string, Technology>();
    public PromoActions promos;
    public MiniEvent miniEvent = new MiniEvent();
    public AutoPromoActions autoPromoActions = new AutoPromoActions();
    public BlackFridayEvent blackFridayEvent = new BlackFridayEvent();
    public AskFriendData askFriendData;
    public string askFriendDataBuildGUID;
    public MapInfo mapInfo;

    // The map: one building id per cell, row by row, -1 where empty.
    public int[] tilesFill = Enumerable.Repeat(-1, MAP_SIZE * MAP_SIZE).ToArray();
    public Rect MapRect = new Rect(0, 0, MAP_SIZE, MAP_SIZE);

    /// <summary>
    /// Rewards waiting between RewardTransactions_Begin and Commit or Rollback, keyed by the guid
    /// that Begin returned.
    /// </summary>
    readonly Dictionary<Guid, RewardItem> pendingRewards = new Dictionary<Guid, RewardItem>();
    /// <summary>
    /// Starts at 0, so the first Update checks the gem store at once.
    /// </summary>
    float gemStoreCheckTimer;
    /// <summary>
    /// Starts at 0, so the first mini-quest generation runs on the first Update after the tutorial.
    /// </summary>
    float miniQuestTimer;
    /// <summary>
    /// False until the first generation. That first call passes true and a longer span of minutes,
    /// and later calls pass one minute.
    /// </summary>
    bool miniQuestsTicked;

    public DataCore()
    {
        // Instance is set before anything else, so objects built here that read DataCore.Instance
        // see this model.
        Instance = this;
        promos = new PromoActions(this);
        // The HUD's quest list shows the quests as they start.
        questManager.QuestsAdded += added => GUIQuests.UpdateQuestList();
        // A quest gone (done or removed) leaves its resident: the residents keep only the quests still running.
        questManager.QuestRemoved += removed => { var humans = Render.Getlayer_Humans(); if (humans != null) humans.RefreshMiniQuests(); };
        // ... and the HUD's quest list drops its row.
        questManager.QuestRemoved += removed => GUIQuests.UpdateQuestList();
        // A resident's order cancelled leaves its resident, and its new order goes to one.
        questManager.CancellableStatusChanged += changed => { var humans = Render.Getlayer_Humans(); if (humans != null) humans.RefreshMiniQuests(); };
        // A completed quest's experience is the player's at once (the complete window shows it as its labels unlock). A UFO quest
        // is completed by loading its bay (UFOUtility.TryCompleteUFOQuest), which raises no QuestComplete when the products were in
        // the storage at the load: its experience comes as the completed quest leaves.
        questManager.QuestComplete += quest => { if (!quest.isUFOQuest) xp += quest.earnExp; };
        questManager.QuestRemoved += removed => { if (removed.isUFOQuest && questManager.completeQuests.Contains(removed.name)) xp += removed.earnExp; };
        // The tutorials hook the model's events, so they come after it.
        tutorials = new Tutorials();
    }

    #region Config
    /// <summary>
    /// The order matters: breakdowns are parsed against collectionData, which must already be
    /// parsed, and the technologies are built from technologyData. The free-technology pass uses
    /// the current level, which is 1 on a new model. When the ConfigCustom asset is missing,
    /// configCustom keeps its previous value.
    /// </summary>
    public void LoadConfig(Hashtable plist)
    {
        buildData = BuildingData.ParseBuildings(plist);
        // OrderBy gives a stable list sorted by Id for code that walks buildings in config order.
        orderedBuildData = buildData.Values.OrderBy(b => b.Id).ToList();
        productData = ProductData.ParseProducts(plist);
        collectionData = CollectionData.ParseCollections(plist);
        dialogData = DialogData.ParseDialogs(plist);
        hiddenBuildData = QuestBuildingData.ParseQuestBuildings(plist);
        technologyData = TechnologyData.ParseTechnologies(plist);
        buffData = BuffData.ParseBuffs(plist);
        breakdownData = BreakdownData.ParseBreakdowns(plist, collectionData);
        territories = ParseTerritories(plist);
        levelsXP = IntList(plist, "LevelsXP");
        // ToDictionary throws if two technology records share a name.
        technologies = technologyData.Values.ToDictionary(t => t.name, t => new Technology(t));
        // A new city starts with the technologies learned that its first level reaches and that cost nothing (farming: the
        // tutorial makes wheat lotus with no research step); a save brings its own.
        foreach (var tech in technologies.Values)
            if (tech.data.level <= level && tech.data.costGameMoney == 0 && tech.data.costRealMoney == 0) tech.level = 1;
        questManager.LoadData(plist);
        mapInfo = new MapInfo(this);
        SettingData.Init(plist);
        TextAsset custom = AssetBundleLoader.LoadTextAsset("ConfigCustom");
        if (custom != null)
            configCustom = new ConfigCustom(Mono.Xml.SecurityParser.LoadAndGetXml(custom.text));
    }

    /// <summary>
    /// A missing key, or a value that is not a list, gives an empty list; each element goes through
    /// Convert.ToInt32.
    /// </summary>
    static List<int> IntList(Hashtable plist, string key)
    {
        var list = new List<int>();
        var arr = plist == null ? null : plist[key] as IList;
        if (arr != null)
            foreach (var v in arr) list.Add(Convert.ToInt32(v));
        return list;
    }

    // "Territories": id -> { Level, CostCoins, CostRubies, Lands: ["x,y", ...] }
    static Dictionary<int, TerritoryData> ParseTerritories(Hashtable plist)
    {
        var result = new Dictionary<int, TerritoryData>();
        var table = plist == null ? null : plist["Territories"] as Hashtable;
        if (table == null) return result;
        foreach (DictionaryEntry kv in table)
        {
            var d = (Hashtable)kv.Value;
            var t = new TerritoryData { id = Convert.ToInt32(kv.Key) };
            // Absent keys give 0 for level and costs and false for Purchased.
            t.level = d.ContainsKey("Level") ? Convert.ToInt32(d["Level"]) : 0;
            t.costCoins = d.ContainsKey("CostCoins") ? Convert.ToInt32(d["CostCoins"]) : 0;
            t.costRubies = d.ContainsKey("CostRubies") ? Convert.ToInt32(d["CostRubies"]) : 0;
            t.purchased = d.ContainsKey("Purchased") && Convert.ToBoolean(d["Purchased"]);
            // A Hashtable returns null for a missing key, so a territory without Lands gets no
            // cells.
            var lands = d["Lands"] as IList;
            if (lands != null)
                foreach (var l in lands)
                {
                    // "12, 34" splits into "12" and " 34", which are trimmed and parsed with the
                    // invariant culture into the point (12, 34).
                    var p = l.ToString().Split(',');
                    t.lands.Add(new Vector2(float.Parse(p[0].Trim(), System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1].Trim(), System.Globalization.CultureInfo.InvariantCulture)));
                }
            // Assignment rather than Add, so two keys that convert to the same id leave the one
            // enumerated last.
            result[t.id] = t;
        }
        return result;
    }

    /// <summary>
    /// The index i is the sprite's id in its collection. Unnamed definitions are skipped, and a
    /// name already known is taken over by the collection added later.
    /// </summary>
    public void AddSpriteCollection(string name, tk2dSpriteCollectionData collection)
    {
        var defs = collection.inst.spriteDefinitions;
        for (int i = 0; i < defs.Length; i++)
        {
            if (string.IsNullOrEmpty(defs[i].name)) continue;
            bImagesSCDictionary[defs[i].name] = collection;
            bImagesSpriteIdsDictionary[defs[i].name] = i;
        }
    }
    #endregion

    #region Money
    /// <summary>
    /// The label update depends on the UI existing; the MoneyChanged event fires whenever a model
    /// exists. Any type other than coins or rubies updates the holiday label.
    /// </summary>
    static void NotifyMoney(MoneyType type)
    {
        // The HUD's money labels show the change (Render holds them while its labels are locked).
        if (Render.IsInitialized && SceneControl.Instance != null && SceneControl.Instance.mainUIController != null)
        {
            if (type == MoneyType.COINS) Render.Instance.UpdateLblCoins();
            else if (type == MoneyType.RUBIES) Render.Instance.UpdateLblRubies();
            else Render.Instance.UpdateLblHoliday();
        }
        if (Instance != null && Instance.MoneyChanged != null) Instance.MoneyChanged(type);
    }

    /// <summary>
    /// The fly effect shows only for a positive amount with a start point and while an
    /// EffectsManager exists.
    /// </summary>
    static void ShowMoneyEffect(ResourceFlyEffect.ResourceType type, int amount, Vector2? from)
    {
        if (from.HasValue && amount > 0 && EffectsManager.instance != null)
            ResourceFlyEffect.StartEffect(from.Value, type, amount);
    }

    /// <summary>
    /// The cast truncates toward zero: 2.9 adds 2 and -2.9 subtracts 2.
    /// </summary>
    public static void AddCoins(float amount) { AddCoins((int)amount, null, false); }
    public static void AddCoins(int amount) { AddCoins(amount, null, false); }
    /// <summary>
    /// A negative amount subtracts without the balance check that UseCoins makes. Only gains report
    /// the new total to the quests.
    /// </summary>
    public static void AddCoins(int amount, Vector2? effectFrom, bool playEffect = false)
    {
        var dc = Instance;
        if (dc == null) return;
        dc.coins += amount;
        if (playEffect) ShowMoneyEffect(ResourceFlyEffect.ResourceType.coin, amount, effectFrom);
        if (dc.questManager != null && amount > 0) dc.questManager.ReachCoins(dc.coins);
        NotifyMoney(MoneyType.COINS);
    }

    public static void AddRubies(int amount) { AddRubies(amount, false, null); }
    /// <summary>
    /// A bought, positive amount marks the player as having bought rubies and resets the used flag,
    /// which the next spend in UseRubies sets again.
    /// </summary>
    public static void AddRubies(int amount, bool bought, Vector2? effectFrom = null)
    {
        var dc = Instance;
        if (dc == null) return;
        dc.rubies += amount;
        if (bought && amount > 0) { dc.playerBoughtRubies = true; dc.playerUsedRubiesAfterBought = false; }
        ShowMoneyEffect(ResourceFlyEffect.ResourceType.rubie, amount, effectFrom);
        NotifyMoney(MoneyType.RUBIES);
    }

    public static void AddHolidayMoney(int amount) { AddHolidayMoney(amount, null, false); }
    public static void AddHolidayMoney(int amount, Vector2? effectFrom, bool playEffect)
    {
        var dc = Instance;
        if (dc == null) return;
        dc.holidayMoney += amount;
        if (playEffect) ShowMoneyEffect(ResourceFlyEffect.ResourceType.holiday, amount, effectFrom);
        NotifyMoney(MoneyType.HOLIDAY);
    }

    /// <summary>
    /// Spins raise no MoneyChanged event and no label update.
    /// </summary>
    public static void AddWheelSpins(int amount) { if (Instance != null) Instance.wheelSpins += amount; }

    public static void AddDebugCoins(int amount) { AddCoins(amount); }
    public static void AddDebugRubies(int amount) { AddRubies(amount); }
    public static void AddDebugHolidayMoney(int amount) { AddHolidayMoney(amount); }

    // Spending fails (and changes nothing) when the player holds less than the amount; the not-enough-money window then offers the rest.
    public static bool UseCoins(int amount)
    {
        var dc = Instance;
        if (dc == null) return false;
        if (amount > dc.coins)
        {
            // Example: holding 30 coins and asking 100 queues the window with 70 missing, and the
            // coins stay at 30.
            WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.COINS, amount - dc.coins));
            return false;
        }
        dc.coins -= amount;
        NotifyMoney(MoneyType.COINS);
        return true;
    }

    /// <summary>
    /// Checks the balance only; unlike UseRubies, it never opens a window.
    /// </summary>
    public static bool CanUseRubies(int amount) { return Instance != null && amount <= Instance.rubies; }

    /// <summary>
    /// With showBank false, a shortage fails without any window.
    /// </summary>
    public static bool UseRubies(int amount, bool showBank = false)
    {
        var dc = Instance;
        if (dc == null) return false;
        if (amount > dc.rubies)
        {
            if (showBank) WindowsController.EnqueueWindow(Prefabs.wndNotEnoughMoney, new GUIWndNotEnoughMoney.NotEnoughValue(MoneyType.RUBIES, amount - dc.rubies));
            return false;
        }
        dc.rubies -= amount;
        if (dc.playerBoughtRubies && amount > 0) dc.playerUsedRubiesAfterBought = true;
        NotifyMoney(MoneyType.RUBIES);
        return true;
    }

    /// <summary>
    /// A shortage fails silently: there is no window for holiday money.
    /// </summary>
    public static bool UseHolidayMoney(int amount)
    {
        var dc = Instance;
        if (dc == null || amount > dc.holidayMoney) return false;
        dc.holidayMoney -= amount;
        NotifyMoney(MoneyType.HOLIDAY);
        return true;
    }

    public void ResetCoinsToZero() { coins = 0; NotifyMoney(MoneyType.COINS); }
    public void ResetRubiesToZero() { rubies = 0; NotifyMoney(MoneyType.RUBIES); }
    public void ResetHolidayMoneyToZero() { holidayMoney = 0; NotifyMoney(MoneyType.HOLIDAY); }

    // A quest's reward is held under a guid from Begin and granted once, on Commit (or CommitAll); Rollback drops it.
    public Guid RewardTransactions_Begin(RewardItem reward)
    {
        var guid = Guid.NewGuid();
        // A null reward still returns a guid, but nothing is stored, so committing it later grants
        // nothing.
        if (reward != null) pendingRewards[guid] = reward;
        return guid;
    }

    public void RewardTransactions_Commit(Guid guid)
    {
        RewardItem reward;
        // An unknown or already committed guid grants nothing, so each reward is granted at most
        // once.
        if (!pendingRewards.TryGetValue(guid, out reward)) return;
        // The entry is removed before the grant, so a second Commit with the same guid finds
        // nothing.
        pendingRewards.Remove(guid);
        GrantReward(reward);
    }

    public void RewardTransactions_Rollback(Guid guid) { pendingRewards.Remove(guid); }

    public void RewardTransactions_CommitAll()
    {
        // Commit removes entries, so the keys are copied first; removing from the dictionary while
        // enumerating its live key collection would throw.
        foreach (var guid in pendingRewards.Keys.ToList()) RewardTransactions_Commit(guid);
    }

    /// <summary>
    /// Reward types not listed in the switch grant nothing.
    /// </summary>
    public static void GrantReward(RewardItem reward)
    {
        switch (reward.type)
        {
            case QItemType.Coins: AddCoins(reward.count); break;
            case QItemType.Rubies: AddRubies(reward.count); break;
            case QItemType.Spins: AddWheelSpins(reward.count); break;
            case QItemType.HolidayMoney: AddHolidayMoney(reward.count); break;
            case QItemType.Product: AddProductToStorage(reward.name, reward.count); break;
            case QItemType.Inventory: AddCollectionItemToCollectionStorage(reward.name, reward.count); break;
        }
    }

    /// <summary>
    /// A login gives 5 rubies; any other type gives 100 coins per level, with the level counted as
    /// at least 1, so level 7 gives 700.
    /// </summary>
    public Price GetRewardForSocialPost(SocialRewardType type)
    {
        return type == SocialRewardType.Login ? new Price(MoneyType.RUBIES, 5) : new Price(MoneyType.COINS, 100 * Math.Max(1, level));
    }

    public int GetRewardForSocialLogin() { return GetRewardForSocialPost(SocialRewardType.Login).amount; }

    // Grants a consumable: money, spins, experience, a gem, products, collection items, buildings or a bank card's content.
    public static void Consume(BaseConsumable item) { Consume(item, false, null); }
    /// <summary>
    /// A resource consumable is matched before a named one. The effect plays for any item kind when
    /// asked and a start position is given.
    /// </summary>
    public static void Consume(BaseConsumable item, bool playEffect, Vector2? effectStartPos)
    {
        var dc = Instance;
        if (dc == null || item == null) return;
        var resource = item as ConsumableResource;
        var named = item as Consumable;
        if (resource != null)
        {
            switch (resource.resourceValue)
            {
                case ConsumableResource.ResourceValues.money: AddCoins(item.count); break;
                case ConsumableResource.ResourceValues.rubies: AddRubies(item.count); break;
                case ConsumableResource.ResourceValues.holiday_money: AddHolidayMoney(item.count); break;
                case ConsumableResource.ResourceValues.wheel_spins: AddWheelSpins(item.count); break;
                // Experience only raises xp; the level follows when CheckNewLevel runs.
                case ConsumableResource.ResourceValues.exp: dc.xp += item.count; break;
                case ConsumableResource.ResourceValues.gem:
                    var gem = item as ConsumableGem;
                    if (gem != null) dc.AddGemStoneToStorage(GemStone.GenerateGemStone(gem.gemClass, gem.gemType));
                    break;
            }
        }
        else if (named != null)
        {
            switch (item.type)
            {
                case BaseConsumable.Types.product: AddProductToStorage(named.value, item.count); break;
                case BaseConsumable.Types.inventory: AddCollectionItemToCollectionStorage(named.value, item.count); break;
                case BaseConsumable.Types.building: AddBuildingToStorage(named.value, item.count); break;
                case BaseConsumable.Types.bankcard:
                    var card = item as ConsumableBankCard;
                    var data = card == null ? null : card.GetCard();
                    if (data != null) data.ProvideContent();
                    break;
            }
        }
        if (playEffect && effectStartPos.HasValue)
            ResourceFlyEffect.StartEffect(effectStartPos.Value, item.resType, item.count, item.resName);
    }
    #endregion

    #region Level
    /// <summary>
    /// levelsXP[i] is the experience that leaves level i + 1. With [100, 250]: 0 gives 1, 100 gives
    /// 2, 249 gives 2, and 250 or more gives 3, the cap being Count + 1.
    /// </summary>
    public int LevelFromXp(int experience)
    {
        int lvl = 1;
        while (lvl - 1 < levelsXP.Count && experience >= levelsXP[lvl - 1]) lvl++;
        return lvl;
    }

    // Raises the level once the experience reaches the config's threshold for the current level, and shows the level-up window.
    public void CheckNewLevel()
    {
        // One level per call: with levelsXP [100, 250] and xp 300 at level 1, the first call
        // reaches 2 and a second reaches 3. At the end of the list nothing changes.
        if (level - 1 >= levelsXP.Count || xp < levelsXP[level - 1]) return;
        level++;
        // New quests are added before LevelUp listeners run, and the window is queued last with
        // the new level as text.
        if (questManager != null) questManager.AddNewQuests();
        if (LevelUp != null) LevelUp();
        if (SceneControl.Instance != null)
            WindowsController.EnqueueWindow(Prefabs.WindowNewLevel, level.ToString());
    }

    // The new level window has been seen: the HUD shows the new level from now on.
    public void ShownNewLevel()
    {
        // Technologies of the new level unlock here, not in CheckNewLevel.
        UpdateTechLock();
        if (GemsAvailabilityUpdated != null) GemsAvailabilityUpdated();
        if (Render.Instance != null) Render.Instance.UpdateLblLevel();
    }
    #endregion

    #region Storages
    /// <summary>
    /// Example: 3 wheat and 2 milk use 5 cells.
    /// </summary>
    public int StorageCellsInUse()
    {
        int used = 0;
        foreach (var kv in productStorage) used += kv.Value;
        return used;
    }

    public bool IsStorageFull() { return StorageCellsInUse() >= availibleStorageCells; }

    /// <summary>
    /// Adds the upgrades to the starting cells until the total reaches the current capacity and
    /// returns that index. With a start of 50 and upgrades of +10 and +20: 60 gives 1, 80 gives 2,
    /// 55 gives 1, and 100 gives -1 because it is beyond every upgrade.
    /// </summary>
    public int CurrentStorageUpgradeItemIndex()
    {
        int cells = availibleStorageCellsOnStart;
        for (int i = 0; i < storageUpgradeItems.Count; i++)
        {
            if (cells >= availibleStorageCells) return i;
            cells += storageUpgradeItems[i].nCells;
        }
        return cells >= availibleStorageCells ? storageUpgradeItems.Count : -1;
    }

    public static void AddProductToStorage(string name) { AddProductToStorage(name, 1); }
    /// <summary>
    /// A count of zero or less is ignored; capacity is not checked here.
    /// </summary>
    public static void AddProductToStorage(string name, int count)
    {
        var dc = Instance;
        if (dc == null || count <= 0) return;
        dc.productStorage.Add(name, count);
        if (dc.questManager != null) dc.questManager.ProductStorageUpdated(name);
    }

    /// <summary>
    /// An unknown product, or one not in storage, returns zeros. Holding 3 at price 10 and asking 5
    /// sells 3 for 30 coins, which AddCoins adds.
    /// </summary>
    public static SellResult SellProduct(string name, int count)
    {
        var result = new SellResult();
        var dc = Instance;
        ProductData data;
        if (dc == null || !dc.productData.TryGetValue(name, out data) || !dc.productStorage.ContainsKey(name)) return result;
        result.sold = Math.Min(count, dc.productStorage[name]);
        result.count = result.sold * data.getSellPrice();
        dc.productStorage.Remove(name, result.sold);
        AddCoins(result.count);
        if (dc.questManager != null)
        {
            dc.questManager.SellProduct(name, result.sold);
            dc.questManager.ProductStorageUpdated(name);
        }
        return result;
    }

    // Ingredients of the named product that the storage holds too few of, with the count missing; an unknown product has none.
    public Dictionary<ProductData, int> GetInsufficientProductsFor(string productName)
    {
        var result = new Dictionary<ProductData, int>();
        // Goes through GetTechnologyProductData, so a technology's name also finds its product.
        ProductData product = GetTechnologyProductData(productName);
        if (product == null) return result;
        foreach (var ing in product.Ingredients)
        {
            string name = ing.Product.Name;
            int have = productStorage.ContainsKey(name) ? productStorage[name] : 0;
            // Example: a recipe needs 3 flour and the storage holds 1, so flour is listed with 2
            // missing.
            if (have < ing.Count) result[ing.Product] = ing.Count - have;
        }
        return result;
    }

    /// <summary>
    /// Sums the ingredient counts: 2 flour and 1 egg give 3; an unknown product gives 0.
    /// </summary>
    public int GetProductComponentsCount(string productName)
    {
        ProductData product = GetTechnologyProductData(productName);
        int count = 0;
        if (product == null) return count;
        foreach (var ing in product.Ingredients) count += ing.Count;
        return count;
    }

    public bool CanProduseProduct(string productName)
    {
        return GetTechnologyProductData(productName) != null && GetInsufficientProductsFor(productName).Count == 0 && CanProduseProductByTech(productName);
    }

    /// <summary>
    /// A product with no technology, or with one that is not in the technologies, counts as
    /// producible; only a locked technology blocks it.
    /// </summary>
    public bool CanProduseProductByTech(string productName)
    {
        ProductData product = GetTechnologyProductData(productName);
        if (product == null) return false;
        Technology tech;
        return string.IsNullOrEmpty(product.Technology) || !technologies.TryGetValue(product.Technology, out tech) || !tech.locked;
    }

    // The product that a technology makes (its callers pass a technology's name), or a product by its own name.
    public ProductData GetTechnologyProductData(string name)
    {
        TechnologyData tech;
        // A name that is both a technology and a product resolves to the technology's product.
        if (technologyData.TryGetValue(name, out tech)) name = tech.GetProductIdUsedByTech();
        ProductData data;
        return productData.TryGetValue(name, out data) ? data : null;
    }

    public static void AddCollectionItemToCollectionStorage(string name) { AddCollectionItemToCollectionStorage(name, 1); }
    /// <summary>
    /// Only a zero count is ignored, so a negative count lowers the total. The event carries the
    /// new total: holding 2 and adding 3 sends (name, 5).
    /// </summary>
    public static void AddCollectionItemToCollectionStorage(string name, int count)
    {
        var dc = Instance;
        if (dc == null || count == 0) return;
        int have;
        // TryGetValue leaves have at 0 for a name not yet stored.
        dc.collectionStorage.TryGetValue(name, out have);
        dc.collectionStorage[name] = have + count;
        if (dc.CollectionStorageChanged != null) dc.CollectionStorageChanged(name, have + count);
    }

    public static int CountCollectionItemInStorage(string name)
    {
        int have = 0;
        if (Instance != null) Instance.collectionStorage.TryGetValue(name, out have);
        return have;
    }

    public int GetCollectionCount(string name) { return CountCollectionItemInStorage(name); }

    /// <summary>
    /// Fails without change when fewer are held. A used-up entry stays in the dictionary with 0.
    /// </summary>
    public static bool UseCollectionItem(string name, int count)
    {
        var dc = Instance;
        if (dc == null || CountCollectionItemInStorage(name) < count) return false;
        dc.collectionStorage[name] -= count;
        if (dc.CollectionStorageChanged != null) dc.CollectionStorageChanged(name, dc.collectionStorage[name]);
        return true;
    }

    /// <summary>
    /// Example: a factor of 0.25 gives 25.
    /// </summary>
    public float CollectionDropPercent() { return collectionDropFactor * 100f; }

    public static void AddBuildingToStorage(string name, int count) { AddBuildingToStorage(name, count, true); }
    /// <summary>
    /// The entry is created on first use. markNew also raises newCount, which
    /// CountNewBuildingsInStorage sums.
    /// </summary>
    public static void AddBuildingToStorage(string name, int count, bool markNew)
    {
        var dc = Instance;
        if (dc == null || count <= 0) return;
        var entry = dc.buildingStorage.Find(e => e.buildName == name);
        if (entry == null) dc.buildingStorage.Add(entry = new BuildingStorageEntry { buildName = name });
        entry.count += count;
        if (markNew) entry.newCount += count;
    }

    public static bool IsBuildingInStorage(string name) { return Instance != null && Instance.buildingStorage.ContainsKey(name); }

    /// <summary>
    /// Takes one at a time and keeps newCount no higher than count: count 3 and new 3 become 2 and
    /// 2. An entry that reaches 0 is removed.
    /// </summary>
    public static bool TakeBuildingFromStorage(string name)
    {
        var dc = Instance;
        var entry = dc == null ? null : dc.buildingStorage.Find(e => e.buildName == name);
        if (entry == null || entry.count <= 0) return false;
        entry.count--;
        entry.newCount = Math.Min(entry.newCount, entry.count);
        if (entry.count == 0) dc.buildingStorage.Remove(entry);
        return true;
    }

    public int CountNewBuildingsInStorage { get { return buildingStorage.Sum(e => e.newCount); } }
    public void ResetNewBuildingsInStorage() { buildingStorage.ForEach(e => e.newCount = 0); }

    public static void TestAndRemoveBuildingFromNewList(string name) { if (Instance != null) Instance.newBuildingsKeys.Remove(name); }

    /// <summary>
    /// 0 for a name never added.
    /// </summary>
    public int GetAdditionalBuildings(string name) { int n; additionalBuildings.TryGetValue(name, out n); return n; }
    /// <summary>
    /// Returns the new count, so the first call for a name returns 1.
    /// </summary>
    public int AddAdditionalBuilding(string name) { return additionalBuildings[name] = GetAdditionalBuildings(name) + 1; }

    /// <summary>
    /// Indexes the buildings with a holiday-money price in Id order. An index out of range grants
    /// nothing.
    /// </summary>
    public void ProvideHolidayBuilding(int index)
    {
        var holidayBuildings = orderedBuildData.Where(b => b.CostHolidayMoney > 0).ToList();
        if (index >= 0 && index < holidayBuildings.Count) AddBuildingToStorage(holidayBuildings[index].Name, 1);
    }
    #endregion

    #region Gems
    public void AddGemStoneToStorage(GemStone stone) { gemStonesStorage.Add(stone); }
    /// <summary>
    /// Removes the first stone equal to the argument, and returns false when none is held.
    /// </summary>
    public bool TakeGemStoneFromStorage(GemStone stone) { return gemStonesStorage.Remove(stone); }
    /// <summary>
    /// Adds the stone only if an equal one is not already held, so returning it twice keeps one
    /// copy.
    /// </summary>
    public void ReturnGemStoneToStorage(GemStone stone) { if (!gemStonesStorage.Contains(stone)) gemStonesStorage.Add(stone); }
    public void ClearGemStoneStorage() { gemStonesStorage.Clear(); }
    public List<GemStone> MatchGemsFromStorage(TileBuilding building) { return gemStonesStorage.FindAll(s => s.IsMatch(building)); }

    public void AddTutorGemStone()
    {
        // A random class with the tutorial's property; a random stone when that pair has no data.
        GemStone stone = GemStone.GenerateGemStone(GemsData.GetRandomClass(), gemStonePropertyTutor) ?? GemStone.GenerateRandomStone();
        AddGemStoneToStorage(stone);
    }

    /// <summary>
    /// A null or already bought entry fails without charging. A coin shortage always opens the
    /// not-enough-money window through UseCoins, and a ruby shortage opens it because showBank is
    /// true.
    /// </summary>
    public bool BuyGemStone(GemStoreEntry entry, Price price, Vector2? effectFrom = null)
    {
        if (entry == null || entry.bought) return false;
        bool paid = price.IsRubies() ? UseRubies(price.amount, true) : UseCoins(price.amount);
        if (!paid) return false;
        entry.bought = true;
        AddGemStoneToStorage(entry.stone);
        return true;
    }

    // The gem store offers new stones once a day.
    public void ForeceRefreshGemStoreData()
    {
        gemStoreData.Clear();
        for (int i = 0; i < GEM_STORE_SIZE; i++) gemStoreData.Add(new GemStoreEntry(GemStone.GenerateRandomStone()));
        // Stores the UTC date, which Update compares with today's date to refresh once per day.
        gemStoreDay = DateTime.UtcNow.Date;
        gemStoreRefreshed = true;
    }

    // An event's chance of a stone falls with the level (GemsData.NextSpawnEvent); a prize's stone (SpawnGemStone) is sure.
    public bool TrySpawnGemStone(GemsData.GemSpawnEvents spawnEvent) { return GemsData.NextSpawnEvent(level) && SpawnGemStone(spawnEvent, null); }

    public bool SpawnGemStone(GemsData.GemSpawnEvents spawnEvent, Action onComplete)
    {
        // onComplete is fired on both paths, whether a stone is given or not.
        if (!isGemsAvailable) { onComplete.Fire(); return false; }
        var stone = GemStone.GenerateRandomStone();
        AddGemStoneToStorage(stone);
        onComplete.Fire();
        return true;
    }
    #endregion

    #region Map
    /// <summary>
    /// Yields cell indices row by row without bounds checks: x 2, y 3, w 2, h 1 gives 302 and 303.
    /// </summary>
    static IEnumerable<int> Cells(int x, int y, int w, int h)
    {
        for (int j = y; j < y + h; j++)
            for (int i = x; i < x + w; i++)
                yield return j * MAP_SIZE + i;
    }

    /// <summary>
    /// The whole rect must fit: x 99 with w 2 is outside because 101 exceeds 100.
    /// </summary>
    bool InMap(int x, int y, int w, int h) { return x >= 0 && y >= 0 && x + w <= MAP_SIZE && y + h <= MAP_SIZE; }

    static IEnumerable<int> TileCells(ITileSprite tile)
    {
        // Position and size are rounded, and the size is at least 1: position (10.4, 5.6) with
        // size (2, 0) covers cells 610 and 611.
        return Cells(Mathf.RoundToInt(tile.Position.x), Mathf.RoundToInt(tile.Position.y), Math.Max(1, Mathf.RoundToInt(tile.Size.x)), Math.Max(1, Mathf.RoundToInt(tile.Size.y)));
    }

    // Fills the tile's cells with its building id; a tile placed by the player (not initial) also leaves the "new" list.
    public void AddTile(ITileSprite tile, bool initial = false)
    {
        if (tile == null || tile.BuildData == null) return;
        // Cells outside the array are skipped. Any id already in a cell is overwritten.
        foreach (int c in TileCells(tile))
            if (c >= 0 && c < tilesFill.Length) tilesFill[c] = tile.BuildData.Id;
        if (!initial) TestAndRemoveBuildingFromNewList(tile.Name);
    }

    public void RemoveTile(ITileSprite tile)
    {
        if (tile == null || tile.BuildData == null) return;
        // Clears only cells that still hold this building's id, so cells since taken by another
        // kind of building stay.
        foreach (int c in TileCells(tile))
            if (c >= 0 && c < tilesFill.Length && tilesFill[c] == tile.BuildData.Id) tilesFill[c] = -1;
    }

    /// <summary>
    /// Cells outside the map count as not empty.
    /// </summary>
    public bool EmptyCell(int x, int y) { return InMap(x, y, 1, 1) && tilesFill[y * MAP_SIZE + x] == -1; }

    public bool EmptySpaceForHuman(int x, int y)
    {
        if (!InMap(x, y, 1, 1)) return false;
        int id = tilesFill[y * MAP_SIZE + x];
        if (id == -1) return true;
        // Without mapInfo every building counts as unknown, so only empty cells accept a human.
        var group = mapInfo == null ? MapInfo.EBuildingGroup.EBG_Unknown : mapInfo.BuildingTypeGroupById(id);
        return group == MapInfo.EBuildingGroup.EBG_Roads || group == MapInfo.EBuildingGroup.EBG_Flowers;
    }

    public bool IsMapRectEmpty(int x, int y, int w, int h) { return InMap(x, y, w, h) && IsMapRectEmptyUnsafe(x, y, w, h); }
    /// <summary>
    /// Callers must keep the rect inside the map: one past the right edge reads the next row's
    /// first cells, and one past the bottom throws.
    /// </summary>
    public bool IsMapRectEmptyUnsafe(int x, int y, int w, int h) { return Cells(x, y, w, h).All(c => tilesFill[c] == -1); }

    public bool TestMapRect(int x, int y, int w, int h, Func<int, bool> allowed)
    {
        // allowed receives every cell's id, -1 for empty cells included.
        return InMap(x, y, w, h) && Cells(x, y, w, h).All(c => allowed(tilesFill[c]));
    }

    public bool TestMapRectWithReason(int x, int y, int w, int h, out string reason, ITileSprite tile)
    {
        // reason stays null on success; otherwise it is "OutOfMap", "TerritoryClosed" or
        // "PlaceOccupied". Flowers and roads never block.
        reason = null;
        if (!InMap(x, y, w, h)) { reason = "OutOfMap"; return false; }
        foreach (int c in Cells(x, y, w, h))
        {
            int id = tilesFill[c];
            if (id == -1) continue;
            var group = mapInfo == null ? MapInfo.EBuildingGroup.EBG_Unknown : mapInfo.BuildingTypeGroupById(id);
            if (group == MapInfo.EBuildingGroup.EBG_Flowers || group == MapInfo.EBuildingGroup.EBG_Roads) continue;
            // The index maps back to coordinates: cell 305 is x 5, y 3. An id of int.MaxValue, or
            // a cell in an unpurchased territory, reads as closed territory.
            reason = (id == int.MaxValue || !IsTerritoryPurchasedAt(c % MAP_SIZE, c / MAP_SIZE)) ? "TerritoryClosed" : "PlaceOccupied";
            return false;
        }
        return true;
    }

    /// <summary>
    /// The first territory that lists the cell decides, matched by exact Vector2 equality; a cell
    /// in no territory counts as purchased.
    /// </summary>
    bool IsTerritoryPurchasedAt(int x, int y)
    {
        var cell = new Vector2(x, y);
        foreach (var t in territories.Values)
            if (t.lands.Contains(cell)) return t.purchased;
        return true;
    }

    // Clears what a building may stand on (flowers, roads) from the rect; buildings keep their cells (the place popup
    // clears the space after it has added the new building).
    public void ClearMapRect(int x, int y, int w, int h)
    {
        // Expects mapInfo to be set, as LoadConfig does. Cells of other buildings keep their ids.
        foreach (int c in Cells(x, y, w, h))
            if (c >= 0 && c < tilesFill.Length && (mapInfo.BuildingTypeGroupById(tilesFill[c]) == MapInfo.EBuildingGroup.EBG_Flowers
                || mapInfo.BuildingTypeGroupById(tilesFill[c]) == MapInfo.EBuildingGroup.EBG_Roads)) tilesFill[c] = -1;
    }

    // True while the residence still has to be built or upgraded to the level: no finished and opened one of that name stands at it or above.
    public bool TestResidencesFactor(string buildingName, int level)
    {
        // With no buildings layer, the residence always counts as still to be built.
        var layer = Render.Getlayer_Buildings();
        return layer == null || layer.FindFirstTile<ITileBuilding>(t => t.Name == buildingName && t.Level >= level
            && !t.IsConstructingNotFinished && !t.IsWaitingForOpening) == null;
    }

    public void OpenTerritory(int territoryID)
    {
        TerritoryData t;
        if (!territories.TryGetValue(territoryID, out t)) return;
        t.purchased = true;
        foreach (var loc in t.lands)
        {
            // Coordinates are truncated to whole cells: land (12, 34) clears cell 3412. Cells
            // outside the array are skipped.
            int c = (int)loc.y * MAP_SIZE + (int)loc.x;
            if (c >= 0 && c < tilesFill.Length) tilesFill[c] = -1;
        }
        if (questManager != null) questManager.ExpandTerritory(territoryID);
        // The broadcast needs no listener.
        Messenger<int>.Broadcast("OpenTerritory", territoryID, MessengerMode.DONT_REQUIRE_LISTENER);
    }
    #endregion

    #region Technologies and quests
    public void UpdateTechLock()
    {
        // Only unlocks: a technology once open stays open here, even if the level later falls.
        foreach (var tech in technologies.Values)
            if (tech.locked && tech.data.level <= level) tech.locked = false;
    }

    public void IssueLearnTechnology(Technology tech)
    {
        // Unlocks whatever the level, then tells the quests.
        tech.locked = false;
        if (questManager != null) questManager.LearnedTechnology(tech.data.name);
    }

    public List<QuestData> GetCurrentQuests()
    {
        // Returns a new list of quests at or below the level that are not completed, including
        // those already running.
        return questManager.questDatas == null ? new List<QuestData>()
            : questManager.questDatas.Values.Where(q => q.level <= level && !questManager.completeQuests.Contains(q.name)).ToList();
    }

    public bool IsDiscounted(string name) { return promos != null && promos.IsDiscounted(name); }
    /// <summary>
    /// discount stays 0 when there are no promos.
    /// </summary>
    public bool IsDiscounted(string name, out float discount) { discount = 0f; return promos != null && promos.IsDiscounted(name, out discount); }

    public int BreakdownCounter { get; set; }
    #endregion

    #region Life cycle
    public void Update()
    {
        if (Contract != null) Contract.UpdateTime(Time.deltaTime);
        // The quests' timers run (a resident's order times out, a cancelled one comes back).
        questManager.Update(Time.deltaTime);
        // Checks the gem store once every 60 seconds of frame time rather than every frame.
        gemStoreCheckTimer -= Time.deltaTime;
        if (gemStoreCheckTimer <= 0f)
        {
            gemStoreCheckTimer = 60f;
            // Refreshes when the stored UTC date is before today.
            if (isGemsAvailable && gemStoreDay < DateTime.UtcNow.Date) ForeceRefreshGemStoreData();
        }
        // Residents' mini quests: a generation tick a minute past the tutorial; the first counts the longest stretch (aqMaxSeconds).
        if (tutorialFinished && (miniQuestTimer -= Time.deltaTime) <= 0f)
        {
            miniQuestTimer = 60f;
            // The first call covers aqMaxSeconds in minutes, at least 1 (600 seconds gives 10);
            // later calls cover 1.
            questManager.GenerateMiniQuests(!miniQuestsTicked, miniQuestsTicked ? 1 : Math.Max(1, aqMaxSeconds / 60));
            miniQuestsTicked = true;
        }
    }

    public void OnApplicationPause(bool paused)
    {
        // Listeners hear the pause before the quests catch up on resume. Resuming reads
        // SceneControl.Instance, which must exist.
        if (ApplicationPaused != null) ApplicationPaused(paused);
        // The time in the background runs off the quests' timers at once (a quest run out there fails quietly).
        if (!paused) questManager.Update((float)SceneControl.Instance.coreTime.LastGamePauseTimeoutSeconds, true);
    }

    public void PostCreate()
    {
        // For a new game: unlocks the technologies of the current level, then starts the quests of
        // that level.
        UpdateTechLock();
        if (questManager != null) questManager.AddNewQuests();
        // The HUD's quest list shows the quests that the save holds too, not only those that start now.
        GUIQuests.UpdateQuestList();
        AllDataIsActual = true;
    }

    public void PostLoad()
    {
        UpdateTechLock();
        // For a loaded game: no new quests are added, and a negative saved happiness is raised to
        // 0.
        happiness = Math.Max(0, happiness);
        AllDataIsActual = true;
    }

    public bool Save(IStateWriteFlow flow)
    {
        // Load reads the fields in this exact order and with these types, so a field added here
        // must be read back at the same place there. Always returns true.
        var w = flow.writer;
        w.Write(coins); w.Write(rubies); w.Write(holidayMoney); w.Write(wheelSpins);
        w.Write(xp); w.Write(level); w.Write(ecology); w.Write(happiness);
        // Written as a plain int through the conversion.
        w.Write((int)availibleStorageCells);
        w.Write(isPayer); w.Write(RemindHelpStamp.ToBinary());

        w.Write(productStorage.Count);
        foreach (var kv in productStorage) { w.Write(kv.Key); w.Write(kv.Value); }
        w.Write(collectionStorage.Count);
        foreach (var kv in collectionStorage) { w.Write(kv.Key); w.Write(kv.Value); }
        w.Write(buildingStorage.Count);
        foreach (var e in buildingStorage) { w.Write(e.buildName); w.Write(e.count); w.Write(e.newCount); }
        w.Write(newBuildingsKeys.Count);
        foreach (var k in newBuildingsKeys) w.Write(k);
        w.Write(additionalBuildings.Count);
        foreach (var kv in additionalBuildings) { w.Write(kv.Key); w.Write(kv.Value); }

        w.Write(gemStonesStorage.Count);
        // Each stone is stored as the string from Serialize and read back with
        // GemStone.Deserialize.
        foreach (var s in gemStonesStorage) w.Write(s.Serialize());
        w.Write(gemStoreDay.ToBinary());
        w.Write(gemStoreData.Count);
        foreach (var e in gemStoreData) { w.Write(e.stone.Serialize()); w.Write(e.bought); }

        w.Write(territories.Count);
        // The id goes before each territory's own data because Load reads it first to find or
        // create the record.
        foreach (var t in territories.Values) { w.Write(t.id); t.Save(w); }
        w.Write(technologies.Count);
        foreach (var t in technologies.Values) t.Save(w);

        // A flag first; the reward and seconds follow only when a contract exists.
        w.Write(Contract != null);
        if (Contract != null) { w.Write(Contract.Reward); w.Write(Contract.SecondsLeft); }
        // Null tutorial data is written as an empty string, which Load skips.
        w.Write(tutorials.Save() ?? string.Empty);
        Buffs.Instance.Save(w);
        questManager.Save(w);
        // The packs given and not yet taken go in the vault, which the save writes after this (a save without them loads).
        miniEvent.Store(DataVault.Vault);
        // So do the first logins to the networks (a save without them loads as none made).
        DataVault.SetValue("PlayerMadeLoginToGPGS", PlayerMadeLoginToGPGS);
        DataVault.SetValue("PlayerMadeLoginToVK", PlayerMadeLoginToVK);
        DataVault.SetValue("PlayerMadeLoginToKakao", PlayerMadeLoginToKakao);
        return true;
    }

    public void Load(IStateLoadContext context)
    {
        // Without a reader, the model keeps its current state.
        if (context == null || context.reader == null) return;
        var r = context.reader;
        coins = r.ReadInt32(); rubies = r.ReadInt32(); holidayMoney = r.ReadInt32(); wheelSpins = r.ReadInt32();
        // ecology goes through its setter, so the quests are told about the loaded value too.
        xp = r.ReadInt32(); level = r.ReadInt32(); ecology = r.ReadInt32(); happiness = r.ReadInt32();
        availibleStorageCells = r.ReadInt32();
        isPayer = r.ReadBoolean(); RemindHelpStamp = DateTime.FromBinary(r.ReadInt64());

        // productStorage becomes a new object while the other storages are cleared in place, so
        // code that kept the old productStorage does not see the loaded products.
        productStorage = new Inventory<string>();
        for (int i = r.ReadInt32(); i > 0; i--) productStorage.Add(r.ReadString(), r.ReadInt32());
        collectionStorage.Clear();
        for (int i = r.ReadInt32(); i > 0; i--) collectionStorage[r.ReadString()] = r.ReadInt32();
        buildingStorage.Clear();
        for (int i = r.ReadInt32(); i > 0; i--) buildingStorage.Add(new BuildingStorageEntry { buildName = r.ReadString(), count = r.ReadInt32(), newCount = r.ReadInt32() });
        newBuildingsKeys.Clear();
        for (int i = r.ReadInt32(); i > 0; i--) newBuildingsKeys.Add(r.ReadString());
        additionalBuildings.Clear();
        for (int i = r.ReadInt32(); i > 0; i--) additionalBuildings[r.ReadString()] = r.ReadInt32();

        gemStonesStorage.Clear();
        for (int i = r.ReadInt32(); i > 0; i--) gemStonesStorage.Add(GemStone.Deserialize(r.ReadString()));
        gemStoreDay = DateTime.FromBinary(r.ReadInt64());
        gemStoreData.Clear();
        for (int i = r.ReadInt32(); i > 0; i--) gemStoreData.Add(new GemStoreEntry(GemStone.Deserialize(r.ReadString()), r.ReadBoolean()));

        for (int i = r.ReadInt32(); i > 0; i--)
        {
            int id = r.ReadInt32();
            TerritoryData t;
            // An id from the save that the config lacks gets a record with only the id; a known id
            // keeps the config's lands and loads over it.
            if (!territories.TryGetValue(id, out t)) territories[id] = t = new TerritoryData { id = id };
            t.Load(r);
        }
        // Technologies missing from the save keep their config state; a null from FromReader is
        // skipped.
        for (int i = r.ReadInt32(); i > 0; i--)
        {
            var t = Technology.FromReader(context);
            if (t != null) technologies[t.data.name] = t;
        }

        // The contract's time runs while the game is off too (its notification announces its end so).
        Contract = r.ReadBoolean() ? new Contract(r.ReadInt32(), Math.Max(0d, r.ReadDouble() - Math.Max(0d, SceneControl.Instance.coreTime.LastGameOffOnTimeoutSeconds))) : null;
        var tutorialsJson = r.ReadString();
        // An empty string leaves the tutorials as they were.
        if (tutorialsJson.Length > 0) tutorials.Load(tutorialsJson);
        Buffs.Instance.Load(r);
        questManager.Load(context);
        miniEvent.Restore(DataVault.Vault);
        PlayerMadeLoginToGPGS = DataVault.GetBoolean("PlayerMadeLoginToGPGS");
        PlayerMadeLoginToVK = DataVault.GetBoolean("PlayerMadeLoginToVK");
        PlayerMadeLoginToKakao = DataVault.GetBoolean("PlayerMadeLoginToKakao");
    }
    #endregion
}
