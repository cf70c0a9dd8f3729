// A building on the city map: its config, level, build state and timers (construction, upgrade, production, rent, happiness, research), balloons, breakdowns, gems, saving and loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Timers run by counting waitTime up to totalTime in UpdateBuildProcess, and reaching the end
/// moves buildState to the next stage. Every state change goes through SetBuildState, which
/// rebuilds the balloon and raises BuildStateChanged. Save writes the fields in the order
/// TileBuildingData.Load reads them, and ApplyData and PostLoad then bring the building back.
/// </summary>
public class TileBuilding : TileSprite, ITileBuilding
{
    /// <summary>
    /// The constructor is protected, so buildings are made here. The three paths differ in what
    /// must still follow: PostCreate, nothing, or ApplyData and then PostLoad.
    /// </summary>
    public static class Factory
    {
        // A finished building at position (initial fill, quest buildings, flowers).
        public static TileBuilding Create(string name, Vector2 position, BuildingData data)
        {
            TileBuilding tile = new TileBuilding(name, data);
            tile.PostCreate(position);
            return tile;
        }

        // A building not yet placed: the preview that the build and placement states move around.
        public static TileBuilding CreateTest(string name, Vector2 position)
        {
            // A special name gets a TileSpecialBuilding from that type's own factory. A plain
            // building takes its data from BuildingData.ObjectByName.
            TileBuilding tile = TileSpecialBuilding.IsSpecial(name)
                ? TileSpecialBuilding.Factory.Construct(name, position)
                : new TileBuilding(name, BuildingData.ObjectByName(name));
            tile.Position = position;
            tile.InitSprites();
            // The preview counts as loaded at once, because no saved state will be applied to it.
            tile.loaded = true;
            return tile;
        }

        // Used when loading: the saved state is applied afterwards, then PostLoad.
        internal static TileBuilding Construct(string name, Vector2 position)
        {
            if (TileSpecialBuilding.IsSpecial(name))
            {
                return TileSpecialBuilding.Factory.Construct(name, position);
            }
            // The sprites are not made here. PostLoad makes them after the saved data has been
            // applied.
            TileBuilding tile = new TileBuilding(name, FindBuildData(name));
            tile.Position = position;
            return tile;
        }
    }

    /// <summary>
    /// This is the length of gemStones. On load, saved gems beyond this many are ignored.
    /// </summary>
    public const int GEM_SLOTS = 3;
    /// <summary>
    /// A happiness of 1 drains to 0 in 3 × 24 × 3600 = 259200 seconds, about 3.86e-6 per second,
    /// when no gem slows it.
    /// </summary>
    public const float HAPPINESS_LOSS_PER_SECOND = 1f / (3f * 24f * 3600f);

    /// <summary>
    /// The level is an index into BuildData.Upgrades, from 0 up to MaxLevel.
    /// </summary>
    int level;
    BuildingState buildState = BuildingState.IDLE;
    /// <summary>
    /// waitTime holds the seconds gone in the current timer, and totalTime holds that timer's
    /// length. Both are saved as they stand.
    /// </summary>
    float waitTime;
    float totalTime;
    float happiness = 1f;
    /// <summary>
    /// This flag and BreakdownProtectBought each keep TryBreakDownAfterProduction from lowering the
    /// building's life.
    /// </summary>
    bool breakdownProtect;
    /// <summary>
    /// A non-empty value marks a quest building. It is the key of the building's entry in
    /// DataCore.hiddenBuildData.
    /// </summary>
    string questBuildingDataKey;
    string lastProductName;
    DateTime lastProductionStartTime;
    DateTime lastProductionFinishTime;
    BreakdownData activeBreakdown;
    ProductData activeProduct;
    AqBuilding visual;
    Baloon mBaloon;
    bool animationPaused;
    bool landmarkMode;
    bool highlighted;
    bool showSelfRadius;

    /// <summary>
    /// Each construction gets a fresh 32-hex-digit GUID without dashes. ApplyData puts the saved id
    /// back, so quests that refer to the id keep the same building across sessions.
    /// </summary>
    public string id { get; private set; }
    public bool loaded;
    /// <summary>
    /// This switch is static. While it is false, state changes rebuild no building's balloon.
    /// </summary>
    public static bool enableBaloonUpdate = true;
    public GemStone[] gemStones;
    /// <summary>
    /// This scales every production time: a value of 2 doubles it.
    /// </summary>
    public int ActiveProductMultiplier = 1;
    public int rubiesCount;
    public int rubiesCountNextLevel;
    public bool BreakdownProtectBought;
    /// <summary>
    /// The life starts at 1, and each collection without protection lowers it by 0.1. The building
    /// breaks down once it reaches 0, and FixProductionBreakdown sets it back to 1.
    /// </summary>
    public float BuildingLife { get; private set; }

    public event Action<ITileBuilding> PositionChanged;
    public event Action<ITileBuilding> RotationChanged;
    public event Action<ITileBuilding> BuildStateChanged;

    protected TileBuilding(string name, BuildingData data)
        : base(name, TileObject.eTileObjectType.Building, true)
    {
        if (data != null)
        {
            BuildData = data;
        }
        id = Guid.NewGuid().ToString("N");
        BuildingLife = 1f;
        gemStones = new GemStone[GEM_SLOTS];
        // Roads, and names without a prefab (or any name before the manager exists), take up a
        // single 1×1 cell.
        Size = FindSize(name);
        mBaloon = new Baloon(this);
    }

    static Vector2 FindSize(string name)
    {
        if (string.Equals(name, "road", StringComparison.OrdinalIgnoreCase) || AqBuildingsManager.Instance == null || !AqBuildingsManager.Instance.HasPrefab(name))
        {
            return Vector2.one;
        }
        return AqBuildingsManager.Instance.GetBuildingSize(name);
    }

    #region Config and state

    public new int Level
    {
        get { return level; }
        // The value is clamped to 0..MaxLevel. With 3 upgrades MaxLevel is 2, so setting 5 stores
        // 2 and setting -1 stores 0.
        set { level = Mathf.Clamp(value, 0, Math.Max(0, MaxLevel)); }
    }

    public override int MaxLevel
    {
        // Without data or upgrades, the highest level is 0, which also blocks StartUpgrade.
        get { return BuildData != null && BuildData.Upgrades != null ? Math.Max(0, BuildData.Upgrades.Count - 1) : 0; }
    }

    public BuildingState BuildState { get { return buildState; } set { SetBuildState(value); } }
    // The windows read and set the seconds left (-1 finishes now); waitTime counts the seconds gone.
    public float WaitTime { get { return totalTime - waitTime; } set { waitTime = totalTime - value; } }
    public float TotalTime { get { return totalTime; } }
    public float Happiness { get { return happiness; } set { happiness = Mathf.Clamp01(value); } }
    public BreakdownData ActiveBreakdown { get { return activeBreakdown; } }
    public ProductData ActiveProduct { get { return activeProduct; } }
    public string LastProductName { get { return lastProductName; } }
    public DateTime LastProductionStartTime { get { return lastProductionStartTime; } }
    public DateTime LastProductionFinishTime { get { return lastProductionFinishTime; } }
    public IBaloon baloon { get { return mBaloon; } }
    public string QuestBuildingDataKey { get { return questBuildingDataKey; } }
    public bool IsQuestBuilding { get { return !string.IsNullOrEmpty(questBuildingDataKey); } }

    public bool IsQuestBuildingAndAccessible
    {
        get
        {
            QuestBuildingData data;
            // The result is false when the key is missing from hiddenBuildData.
            return IsQuestBuilding && DataCore.Instance.hiddenBuildData.TryGetValue(questBuildingDataKey, out data) && data.IsAccessible;
        }
    }

    public bool CheckId(string otherId) { return id == otherId; }

    /// <summary>
    /// This relies on the enum order: every ruby farm state lies between RUBY_FARM_NOT_AVAILABLE
    /// and RUBY_FARM_PRODUCTION_COMPLETE.
    /// </summary>
    public bool isRubieFarm { get { return BuildState >= BuildingState.RUBY_FARM_NOT_AVAILABLE && BuildState <= BuildingState.RUBY_FARM_PRODUCTION_COMPLETE; } }
    public bool IsConstructing { get { return buildState == BuildingState.CONSTRUCTING || buildState == BuildingState.CONSTRUCTING_COMPLETE; } }
    /// <summary>
    /// Unlike IsConstructing, this includes PREPARING_BUILDING but not CONSTRUCTING_COMPLETE. A
    /// residence loses happiness from the moment construction ends.
    /// </summary>
    public bool IsConstructingNotFinished { get { return buildState == BuildingState.CONSTRUCTING || buildState == BuildingState.PREPARING_BUILDING; } }
    public bool IsUpgrading { get { return buildState == BuildingState.UPGRADING || buildState == BuildingState.UPGRADING_COMPLETE; } }
    public bool IsConstructingOrUpgrading { get { return IsConstructing || IsUpgrading; } }
    public bool IsResearching { get { return buildState == BuildingState.RESEARCH; } }
    public bool IsWaitingForOpening { get { return buildState == BuildingState.CONSTRUCTING_COMPLETE || buildState == BuildingState.UPGRADING_COMPLETE || buildState == BuildingState.RESEARCH_COMPLETE; } }
    public bool IsProductionBroken { get { return buildState == BuildingState.PRODUCTION_BREAKDOWN || buildState == BuildingState.PRODUCTION_BREAKDOWN_COMPLETE; } }
    public bool IsProdutionInProgress { get { return buildState == BuildingState.PRODUCTION; } }
    public bool IsWaitingForProductCollect { get { return buildState == BuildingState.PRODUCTION_COMPLETE; } }
    public bool IsProductionBuildingCanMakeProduct { get { return BuildType == BuildingTypeEnum.PRODUCTION && buildState == BuildingState.IDLE; } }
    public bool CanShowProductionDetails { get { return BuildType == BuildingTypeEnum.PRODUCTION && !IsConstructingOrUpgrading && buildState != BuildingState.PREPARING_BUILDING; } }
    /// <summary>
    /// An upgrade needs a level below the maximum and nothing running or waiting: no construction,
    /// upgrade, breakdown, running production or product left to collect.
    /// </summary>
    public bool CanStartUpgradeNow { get { return Level < MaxLevel && !IsConstructingOrUpgrading && !IsProductionBroken && buildState != BuildingState.PRODUCTION && buildState != BuildingState.PRODUCTION_COMPLETE; } }
    /// <summary>
    /// Quest buildings and buildings still being prepared never move.
    /// </summary>
    public bool IsAbleToMove { get { return !IsQuestBuilding && buildState != BuildingState.PREPARING_BUILDING; } }


    public virtual string BreakdownImage { get { return activeBreakdown != null ? activeBreakdown.Image : string.Empty; } }
    public virtual string BreakdownName { get { return activeBreakdown != null ? activeBreakdown.localizedName : string.Empty; } }
    public virtual string BreakdownDescription { get { return activeBreakdown != null ? activeBreakdown.localizedDescription : string.Empty; } }

    public bool BreakdownProtect { get { return breakdownProtect; } set { breakdownProtect = value; } }

    // Protection holds while it was bought or a protection gem is alive in the building.
    public bool BreakdownProtectFunc { get { return BreakdownProtectBought || GetGemEffectValue(GemsData.PropertyType.Protection) > 0f; } }

    public void SwitchBreakdownProtected(bool protect)
    {
        breakdownProtect = protect;
    }

    protected virtual BuildingData GetInitialBuildingData()
    {
        return BuildData;
    }

    public void SetBuildState(BuildingState state)
    {
        // Setting the current state again does nothing: no balloon rebuild and no event. Code that
        // needs a balloon refresh without a state change calls UpdateBaloon instead.
        if (buildState == state)
        {
            return;
        }
        buildState = state;
        UpdateBaloon();
        if (visual != null)
        {
            // Every state change also passes the current level to the animator.
            visual.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, level);
        }
        // Subscribers see the new state already set and the balloon already rebuilt.
        BuildStateChanged.Fire(this);
        // A building counts in the city's ecology from the end of its construction (TileLayerBuildings.RecalcEco): the sum is taken again.
        if (state == BuildingState.CONSTRUCTING_COMPLETE && Render.IsInitialized)
        {
            Render.Getlayer_Buildings().RecalcEco();
        }
    }

    void StartTimer(BuildingState state, float seconds)
    {
        // The timer restarts at 0, and a negative length counts as 0. A zero-length timer finishes
        // on the next UpdateBuildProcess, because 0 >= 0.
        waitTime = 0f;
        totalTime = Mathf.Max(0f, seconds);
        SetBuildState(state);
    }

    #endregion

    #region Position and looks

    public override Vector2 Position
    {
        get { return base.Position; }
        set
        {
            // The base setter always runs, but the event fires only on a real move.
            bool changed = value != base.Position;
            base.Position = value;
            if (changed)
            {
                PositionChanged.Fire(this);
            }
        }
    }

    public override void Rotate()
    {
        base.Rotate();
        RotationChanged.Fire(this);
    }

    public RectInt GetRectInt()
    {
        // The rounding is the same as in RectInt's conversion from Rect, halves to even.
        return new RectInt(Mathf.RoundToInt(Position.x), Mathf.RoundToInt(Position.y), Mathf.RoundToInt(Size.x), Mathf.RoundToInt(Size.y));
    }

    public override void InitSprites()
    {
        // The call can be repeated: it does nothing before a Transform exists or once art of
        // either kind is present.
        if (Transform == null || visual != null || Sprites.Count > 0)
        {
            return;
        }
        AqBuildingsManager manager = AqBuildingsManager.Instance;
        if (manager != null && manager.HasPrefab(Name))
        {
            // A building with an AqBuilding prefab gets that art, which is handed this tile and
            // starts its own update process. Without one, the base sprites are used and a Ticker
            // drives the timers.
            visual = manager.SpawnBuilding(Name);
        }
        if (visual != null)
        {
            visual.transform.parent = Transform;
            visual.transform.localPosition = Vector3.zero;
            visual.LegacyBuildingRef = this;
            visual.StartUpdateBuildingProcess();
        }
        else
        {
            base.InitSprites();
            // The check keeps a Transform to a single Ticker, so the timers never run twice per
            // frame.
            if (Transform.GetComponent<Ticker>() == null)
            {
                Transform.gameObject.AddComponent<Ticker>().owner = this;
            }
        }
    }

    public override void ClearSprites()
    {
        if (visual != null)
        {
            // Unity removes the object at the end of the frame, but the field is cleared at once,
            // so InitSprites can spawn new art.
            UnityEngine.Object.Destroy(visual.gameObject);
            visual = null;
        }
        base.ClearSprites();
    }

    public override void Destroy()
    {
        // The balloon is hidden first, so its marker does not stay up for a building that has
        // gone.
        mBaloon.Show(false);
        base.Destroy();
    }

    public override bool Visible
    {
        get { return base.Visible; }
        set
        {
            base.Visible = value;
            if (visual != null)
            {
                // The art is active only when the building is visible and not in landmark mode.
                visual.gameObject.SetActive(value && !landmarkMode);
            }
            // The balloon goes with the building; a caller that shows it in another mode hides it itself (TileLayer.ShowTiles).
            mBaloon.Show(value);
        }
    }

    public void SetLandmarkMode(bool landmarkMode)
    {
        this.landmarkMode = landmarkMode;
        // Assigning Visible to itself recomputes whether the art is active under the new mode.
        Visible = Visible;
    }

    public void Highlight(bool highlight)
    {
        highlighted = highlight;
        // Without a buildings manager, even a highlighted building is drawn white.
        SetColor(highlight && AqBuildingsManager.Instance != null ? AqBuildingsManager.Instance.highliteColor : Color.white);
    }

    public void HighlightBuilding_Enter() { Highlight(true); }
    public void HighlightBuilding_Leave() { Highlight(false); }
    /// <summary>
    /// The stored flag is applied again, for example after the edit tint has changed the colour.
    /// </summary>
    public void HighlightBuilding_Update() { Highlight(highlighted); }

    // In edit mode the building is tinted green where it may stand and red where it may not.
    public void SetEditLightLayerColorIndividualy()
    {
        SetColor(Utilities.AllowPutTile(this) ? Color.green : Color.red);
    }

    public void UpdateEditLightLayer()
    {
        // Play mode always clears the tint. Any other mode shows the placement colour.
        if (DataCore.Instance.currentMode == DataCore.Mode.PLAY)
        {
            SetColor(Color.white);
        }
        else
        {
            SetEditLightLayerColorIndividualy();
        }
    }

    public void ClearPaddingSprites()
    {
        ShowSelfRadius(false);
    }

    public void ShowSelfRadius(bool bShow)
    {
        showSelfRadius = bShow;
    }

    public void UpdateSelfRadius()
    {
        ShowSelfRadius(showSelfRadius);
    }

    public void PauseAnimation()
    {
        animationPaused = true;
        if (visual != null)
        {
            visual.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Scaffolding, 0);
        }
    }

    public void PlayAnimation() { animationPaused = false; }
    public void ResumeAnimation() { animationPaused = false; }

    public void DebugDraw()
    {
        Bounds b = Bounds;
        // The wire box is red while production is broken and green otherwise.
        Gizmos.color = IsProductionBroken ? Color.red : Color.green;
        Gizmos.DrawWireCube(b.center, b.size);
    }

    #endregion

    #region Balloon

    public Vector3 BaloonPosition
    {
        // The height grows with the larger side of the building: a 1×1 building gives 0.45 and a
        // 3×2 building gives 0.75.
        get { return new Vector3(0f, 0.3f + 0.15f * Mathf.Max(Size.x, Size.y), -0.1f); }
    }

    /// <summary>
    /// The balloon bobs for everything except an empty balloon and a production in progress.
    /// </summary>
    public bool BaloonNeedsUpDownAnimation { get { return mBaloon.state.type != BaloonTypeEnum.Empty && mBaloon.state.type != BaloonTypeEnum.Producing; } }

    public void UpdateBaloonPosition()
    {
        mBaloon.UpdatePosition();
    }

    public void StartBaloonEffect(BaloonTypeEnum type)
    {
        // The effect's progress comes from the building's own timer, so it matches the running
        // countdown.
        StartBaloonEffect(type, waitTime, totalTime);
    }

    public void StartBaloonEffect(BaloonTypeEnum type, float wait, float fix)
    {
        mBaloon.StartBaloonEffect(type, wait, fix);
    }

    // The balloon that the current state asks for, with the action a tap on it does.
    BaloonState GetBaloonState()
    {
        BaloonState s = new BaloonState();
        // States not named below (IDLE, RENT_COLLECTION, HAPPINESS_PRODUCTION, a growing ruby farm
        // and others) keep whatever Clear leaves: no type and no action set here.
        s.Clear();
        switch (buildState)
        {
            case BuildingState.CONSTRUCTING:
            case BuildingState.UPGRADING:
                s.type = BaloonTypeEnum.BuildingOrUpgrading;
                break;
            case BuildingState.CONSTRUCTING_COMPLETE:
                s.type = BaloonTypeEnum.OpenAfterFirstBuild;
                s.onClick = BaloonClick_OpenBuilding;
                break;
            case BuildingState.UPGRADING_COMPLETE:
                s.type = BaloonTypeEnum.OpenAfterUpgrade;
                s.onClick = BaloonClick_OpenBuilding;
                break;
            case BuildingState.RESEARCH:
                s.type = BaloonTypeEnum.Researching;
                break;
            case BuildingState.RESEARCH_COMPLETE:
                s.type = BaloonTypeEnum.OpenAfterResearch;
                s.onClick = BaloonClick_OpenBuilding;
                break;
            case BuildingState.PRODUCTION:
                s.type = BaloonTypeEnum.Producing;
                // The product icon is shown only while the product is known.
                s.iconName = activeProduct != null ? activeProduct.Image : null;
                break;
            case BuildingState.PRODUCTION_COMPLETE:
                s.type = BaloonTypeEnum.CollectProduct;
                s.iconName = activeProduct != null ? activeProduct.Image : null;
                s.onClick = CollectProduct;
                break;
            case BuildingState.PRODUCTION_BREAKDOWN:
            case BuildingState.PRODUCTION_BREAKDOWN_COMPLETE:
                s.type = BaloonTypeEnum.ProductionBreakdown;
                s.iconName = BreakdownImage;
                if (activeBreakdown != null)
                {
                    // A tap opens the production window of this building. Without breakdown data
                    // the balloon takes no tap.
                    s.onClick = () => GameStatePlay.ShowBuildProduction(this, string.Empty);
                }
                break;
            case BuildingState.RENT_COLLECTION_COMPLETE:
                s.type = BaloonTypeEnum.CollectRent;
                s.onClick = CollectRent;
                break;
            case BuildingState.HAPPINESS_PRODUCTION_COMPLETE:
                s.type = BaloonTypeEnum.CollectHappiness;
                s.onClick = CollectHappiness;
                break;
            case BuildingState.RUBY_FARM_PRODUCTION_COMPLETE:
                s.type = BaloonTypeEnum.CollectRubies;
                s.onClick = CollectRubies;
                break;
        }
        return s;
    }

    void UpdateBaloon()
    {
        if (enableBaloonUpdate)
        {
            // Setup copies the state and ends any running effect.
            mBaloon.Setup(GetBaloonState());
        }
    }

    public void BaloonClick_OpenBuilding()
    {
        // The branch is chosen by the state at the moment of the tap.
        switch (buildState)
        {
            case BuildingState.CONSTRUCTING_COMPLETE:
                if (DataCore.questCore != null)
                {
                    // The quest core hears of the new building before StartWorking changes its
                    // state.
                    DataCore.questCore.PlacedNewBuild(Name);
                }
                StartWorking();
                break;
            case BuildingState.UPGRADING_COMPLETE:
                // The level rises when the upgraded building is opened, not when the timer ends,
                // and it never goes past MaxLevel.
                level = Math.Min(level + 1, MaxLevel);
                if (DataCore.questCore != null)
                {
                    DataCore.questCore.UpgradedBuild(id);
                    DataCore.questCore.UpgradedBuildForLevel(Name, level);
                }
                Tutorial.UpgradedBuild(id);
                StartWorking();
                break;
            case BuildingState.RESEARCH_COMPLETE:
                // The research level rises in the same way. The override may already move the
                // state, so IDLE is set only if it has not.
                level = Math.Min(level + 1, MaxLevel);
                OnQuestBuildingLevelUp();
                if (buildState == BuildingState.RESEARCH_COMPLETE)
                {
                    SetBuildState(BuildingState.IDLE);
                }
                // A place researched in steps offers its next step.
                UpdateQuestBuildingState();
                break;
            default:
                // Any other tapped state simply returns to IDLE.
                SetBuildState(BuildingState.IDLE);
                break;
        }
    }

    protected virtual void OnQuestBuildingLevelUp()
    {
        if (IsQuestBuilding && DataCore.questCore != null)
        {
            DataCore.questCore.ResearchedHiddenPlace(questBuildingDataKey);
        }
    }

    // After opening, each kind of building goes to its usual work.
    void StartWorking()
    {
        // A residence starts collecting rent and a business starts making happiness. Every other
        // type rests in IDLE.
        switch (BuildType)
        {
            case BuildingTypeEnum.RESIDENCE:
                StartRentCollection();
                break;
            case BuildingTypeEnum.BUSINESS:
                StartTimer(BuildingState.HAPPINESS_PRODUCTION, HappinessCollectionTime());
                break;
            default:
                SetBuildState(BuildingState.IDLE);
                break;
        }
    }

    #endregion

    #region Construction, upgrade, research

    public void StartPreparingBuilding()
    {
        SetBuildState(BuildingState.PREPARING_BUILDING);
    }

    public void StartConstructing(bool fromStorage = false)
    {
        // A building taken from storage, or one without data, builds in no time.
        float time = fromStorage || BuildData == null ? 0f : BuildData.BuildingTime;
        StartTimer(BuildingState.CONSTRUCTING, time);
        // With no time, the state passes through CONSTRUCTING straight to CONSTRUCTING_COMPLETE,
        // raising both events, and then waits for the open tap.
        if (time <= 0f)
        {
            SetBuildState(BuildingState.CONSTRUCTING_COMPLETE);
        }
    }

    public void StartUpgrade()
    {
        // CanStartUpgradeNow needs Level < MaxLevel, and MaxLevel is 0 without data. So BuildData
        // is set whenever the lines below run.
        if (!CanStartUpgradeNow)
        {
            return;
        }
        StartTimer(BuildingState.UPGRADING, BuildData.UpgradeTime);
        if (BuildData.UpgradeTime <= 0)
        {
            SetBuildState(BuildingState.UPGRADING_COMPLETE);
        }
    }

    public void StartResearch()
    {
        // A zero-length research is not finished here. It completes on the next frame update.
        StartTimer(BuildingState.RESEARCH, BuildData != null ? BuildData.BuildingTime : 0f);
    }

    public void SkipResearch()
    {
        if (buildState == BuildingState.RESEARCH)
        {
            // The timer is set to full so the progress reads complete.
            waitTime = totalTime;
            SetBuildState(BuildingState.RESEARCH_COMPLETE);
        }
    }

    public void AsQuestBuilding(string questBuildingDataKey)
    {
        this.questBuildingDataKey = questBuildingDataKey;
        // The research balloon is offered as soon as the key is set, if the rules below allow it.
        UpdateQuestBuildingState();
    }

    public void UpdateQuestBuildingState()
    {
        // The UFO is researched (into the laboratory) only once it has flown: UFOUtility says when.
        if (IsQuestBuilding && Level < MaxLevel && buildState == BuildingState.IDLE && IsQuestBuildingAndAccessible
            && (Name != UFOUtility.UFO_TILE_NAME || UFOUtility.IsNeedToShowBaloon(this)))
        {
            // This balloon is set directly on mBaloon and the state stays IDLE. The next change
            // through SetBuildState replaces it.
            mBaloon.Setup(new BaloonState { type = BaloonTypeEnum.NeedResearch, onClick = ShowQuestBuildingInfo });
        }
    }

    public void ShowQuestBuildingInfo()
    {
        if (IsQuestBuilding)
        {
            WindowsController.EnqueueWindow(Prefabs.WndHiddenBuildInfo, this);
        }
    }

    public void PatchQuestBuildingLevel(int newLevel)
    {
        // The level is written directly: no state change, no balloon and no event follow.
        level = Mathf.Clamp(newLevel, 0, MaxLevel);
    }

    // The ruby farm's next level grows in the time of its status: the status tells the next level's rubies and no faster time.
    public float totalTimeNextLevel
    {
        // Buildings other than the ruby farm show their BuildData.BuildingTime.
        get { return isRubieFarm ? totalTime : BuildData != null ? BuildData.BuildingTime : 0f; }
    }

    #endregion

    #region Production

    public void StartProduction(string productName)
    {
        ProductData product;
        // An unknown product throws before any field or storage has been touched.
        if (!DataCore.Instance.productData.TryGetValue(productName, out product))
        {
            throw new ArgumentException("Unknown product " + productName);
        }
        activeProduct = product;
        lastProductName = productName;
        lastProductionStartTime = DateTime.Now;
        // The ingredients go into the production (the window checked that the storage holds them).
        foreach (ProductData.Ingredient ingredient in product.Ingredients)
        {
            DataCore.Instance.productStorage.Remove(ingredient.Product.Name, ingredient.Count);
            if (DataCore.questCore != null) DataCore.questCore.ProductStorageUpdated(ingredient.Product.Name);
        }
        // With BuildingTime 600, a multiplier of 2 and a gem value of 1.5, the time is 1200 / 1.5
        // = 800 seconds. With no gems the sum is 0 and the divisor is clamped to 1.
        float time = product.BuildingTime * ActiveProductMultiplier;
        // A multiplier (GemsData.PropValues), as the rent's collection time takes it.
        time /= Mathf.Max(1f, GetGemEffectValue(GemsData.PropertyType.DecreaseProductionTime));
        StartTimer(BuildingState.PRODUCTION, time);
        if (DataCore.questCore != null)
        {
            DataCore.questCore.ProductStart(productName);
        }
        // A zero-length production completes at once, without waiting for a frame.
        if (time <= 0f)
        {
            FinishProduction();
        }
    }

    void FinishProduction()
    {
        lastProductionFinishTime = DateTime.Now;
        SetBuildState(BuildingState.PRODUCTION_COMPLETE);
    }

    // The finished product drops next to the building and goes to the storage.
    public void CollectProduct()
    {
        if (buildState != BuildingState.PRODUCTION_COMPLETE || activeProduct == null)
        {
            return;
        }
        // A full storage takes nothing in: the product waits at the building, and the storage full window offers more cells.
        if (DataCore.Instance.IsStorageFull())
        {
            GUIWndStorageFull.OpenStorageFull(activeProduct.Name);
            return;
        }
        // The product is kept in a local because activeProduct is cleared before the pickups are
        // made.
        ProductData product = activeProduct;
        activeProduct = null;
        SetBuildState(BuildingState.IDLE);
        // One pickup plus the rounded AdditionalProduct value: a gem value of 1 gives two pickups.
        int count = 1 + Mathf.RoundToInt(GetGemEffectValue(GemsData.PropertyType.AdditionalProduct));
        for (int i = 0; i < count; i++)
        {
            Render.Getlayer_Pickups().AddTile(TilePickup.Factory.Create(product.Name, product.Image, Position, TilePickup.eItemType.PRODUCT, 0, "Default", true, this));
        }
        // The breakdown roll comes after the pickups, so even the collection that breaks the
        // building still delivers.
        TryBreakDownAfterProduction();
    }

    void TryBreakDownAfterProduction()
    {
        // Any protection, or breakdown data that is missing or empty, leaves the life untouched.
        if (breakdownProtect || BreakdownProtectFunc || DataCore.Instance.breakdownData == null || DataCore.Instance.breakdownData.Count == 0)
        {
            return;
        }
        BuildingLife = Mathf.Max(0f, BuildingLife - 0.1f);
        // The life stays at 0 until the building is repaired, so every later collection without
        // protection tries BreakDown again.
        if (BuildingLife <= 0f)
        {
            BreakDown();
        }
    }

    public void BreakDown()
    {
        List<BreakdownData> available = BreakdownData.ListOfAvailible();
        // With no breakdown available, nothing changes and the building keeps working.
        if (available.Count == 0)
        {
            return;
        }
        // Random.Range with ints excludes the upper bound, so every index from 0 to Count - 1 can
        // be drawn.
        activeBreakdown = available[UnityEngine.Random.Range(0, available.Count)];
        DataCore.Instance.BreakdownCounter++;
        SetBuildState(BuildingState.PRODUCTION_BREAKDOWN);
        // A breakdown may bring the protection offer for this building, or the tools pack.
        DataCore.Instance.promos.CheckActions(PromoActions.CheckActionReason.BreakDown, this);
    }

    public void WOFBreakdown()
    {
        BreakDown();
    }

    public void FixProductionBreakdown(bool useInventoryItems)
    {
        if (!IsProductionBroken)
        {
            return;
        }
        if (useInventoryItems && activeBreakdown != null)
        {
            // Repair items are used only when the caller asks for it. Otherwise nothing is taken
            // here.
            foreach (BreakdownData.RepairItemEntry item in activeBreakdown.ItemsToRepair)
            {
                DataCore.UseCollectionItem(item.RepairItem.Name, item.Count);
            }
        }
        activeBreakdown = null;
        // A repaired building starts again at full life.
        BuildingLife = 1f;
        SetBuildState(BuildingState.IDLE);
        if (DataCore.questCore != null)
        {
            DataCore.questCore.RepairBuilding(this);
        }
        Core.GameFlow.OnProductionBuildingFix(Name);
    }

    public void Debug_SetBuildingLife(float life)
    {
        BuildingLife = Mathf.Clamp01(life);
    }

    #endregion

    #region Rent and happiness

    public int BuildRentCoinsProfit(int levelToCheck)
    {
        return Utilities.BuildRentCoinsProfit(levelToCheck, this);
    }

    float RentCollectionTime()
    {
        float time = BuildData != null ? BuildData.ProductionTime : 0f;
        // With ProductionTime 3600 and a gem sum of 0.5, GetGemEffectValue returns 1.5 and the
        // rent takes 2400 seconds. Without gems it returns 1 and takes 3600 seconds.
        return time / Mathf.Max(1f, GetGemEffectValue(GemsData.PropertyType.DecreaseRentCollectionTime));
    }

    float HappinessCollectionTime()
    {
        float time = BuildData != null ? BuildData.HappinessTimeProfit : 0f;
        // The happiness time works the same way: no gems gives a divisor of 1.
        return time / Mathf.Max(1f, GetGemEffectValue(GemsData.PropertyType.DecreaseHappinessCollectionTime));
    }

    public void StartRentCollection()
    {
        StartTimer(BuildingState.RENT_COLLECTION, RentCollectionTime());
    }

    /// <summary>
    /// Only the length changes and the seconds already gone are kept. If the new length is below
    /// them, the next frame update completes the timer.
    /// </summary>
    public void UpdateWaitAndTotalTime()
    {
        if (buildState == BuildingState.RENT_COLLECTION)
        {
            totalTime = RentCollectionTime();
        }
        else if (buildState == BuildingState.HAPPINESS_PRODUCTION)
        {
            totalTime = HappinessCollectionTime();
        }
    }

    void CollectRent()
    {
        if (buildState != BuildingState.RENT_COLLECTION_COMPLETE)
        {
            return;
        }
        // The coins depend on the happiness. A tool may drop next, and then the rent timer starts
        // again.
        DoCollectCoins(Utilities.GetRentForHappiness(happiness, this));
        DropCollectionItem();
        StartRentCollection();
    }

    public void DoCollectCoins(int costValue)
    {
        // A rent of zero or less drops no coin pickup.
        if (costValue <= 0)
        {
            return;
        }
        Render.Getlayer_Pickups().AddTile(TilePickup.Factory.Create("coins", "coin_wo_ipad3", Position, TilePickup.eItemType.COINS, costValue, "Default", true, this));
    }

    // The rent may bring one of the tools that the building gives (at the settings' percent), while breakdowns are on.
    void DropCollectionItem()
    {
        List<string> names = GetAvailibleDropColectionsNames();
        // A value drawn from 0..100 must fall below the percent. With 20, about one collection in
        // five drops a tool. No tools, or breakdowns switched off, means no drop.
        if (names.Count == 0 || !UserProfile.BreakdownEnabled || UnityEngine.Random.value * 100f >= DataCore.Instance.CollectionDropPercent())
        {
            return;
        }
        string name = names[UnityEngine.Random.Range(0, names.Count)];
        Render.Getlayer_Pickups().AddTile(TilePickup.Factory.Create(name, CollectionData.ObjectByName(name).Image, Position, TilePickup.eItemType.COLLECTION, 0, "Default", true, this));
    }

    // A business building hands its happiness to the residences in its radius.
    void CollectHappiness()
    {
        if (buildState != BuildingState.HAPPINESS_PRODUCTION_COMPLETE)
        {
            return;
        }
        // With no handler and no provider, the houses' happiness is written directly from their
        // own values.
        SimulateHappyCollect(null, null);
        if (DataCore.questCore != null)
        {
            DataCore.questCore.MakedProfitFromBusiness(Name);
        }
        // The next happiness timer starts right after the collection.
        StartTimer(BuildingState.HAPPINESS_PRODUCTION, HappinessCollectionTime());
    }

    public float HappinessProfitValue
    {
        get
        {
            // A GiveMaxHappiness gem makes the profit 1, which fills any house in one collection.
            if (GetGemEffectValue(GemsData.PropertyType.GiveMaxHappiness) > 0f)
            {
                return 1f;
            }
            // HappinessProfit is a percent: 25 gives 0.25, and an IncreaseHappinessBonus of 0.2
            // raises it to 0.3.
            float profit = BuildData != null ? BuildData.HappinessProfit / 100f : 0f;
            return profit * (1f + GetGemEffectValue(GemsData.PropertyType.IncreaseHappinessBonus));
        }
    }

    // Adds this building's happiness to each residence in its radius; the handler hears each change,
    // and happyProvider (when given) says the happiness to start from instead of the residence's own.
    public void SimulateHappyCollect(AddHappinessHandler handler, Func<ITileBuilding, float> happyProvider)
    {
        float profit = HappinessProfitValue;
        // This value only reaches the handler; the direct path below does not use it.
        bool momentalRent = GetGemEffectValue(GemsData.PropertyType.MomentalRentInRadius) > 0f;
        foreach (ITileBuilding house in GetBuildingsInHappyRadius(BuildingTypeEnum.RESIDENCE, true))
        {
            float before = happyProvider != null ? happyProvider(house) : house.Happiness;
            // With 0.8 before and a profit of 0.3, the result is clamped to 1.0 and maxReached is
            // true.
            float after = Mathf.Clamp01(before + profit);
            bool maxReached = after >= 1f;
            if (handler != null)
            {
                handler(house, after, maxReached, momentalRent);
            }
            else
            {
                house.Happiness = after;
                if (DataCore.questCore != null)
                {
                    DataCore.questCore.ReachedAnyHappiness(house.id);
                    if (maxReached)
                    {
                        DataCore.questCore.ReachedMaxHappiness(house.id);
                    }
                }
            }
        }
    }

    public List<ITileBuilding> GetBuildingsInHappyRadius(BuildingTypeEnum bType = BuildingTypeEnum.RESIDENCE, bool forceUpdateList = false)
    {
        List<ITileBuilding> result = new List<ITileBuilding>();
        // A building being placed is on no layer yet: it looks at the buildings' layer.
        TileLayer buildings = layer ?? Render.Getlayer_Buildings();
        if (BuildData == null || buildings == null)
        {
            return result;
        }
        // The gem widens the radius by whole cells, rounded.
        int extra = Mathf.RoundToInt(GetGemEffectValue(GemsData.PropertyType.IncreaseHappyRadius));
        // The footprint grows by the radius plus the gem cells on each side. At position (10, 10),
        // size 2×2 and radius 3 on both axes, the area is (7, 7) with size 8×8.
        Rect area = new Rect(Position.x - BuildData.HappinessRadiusX - extra, Position.y - BuildData.HappinessRadiusY - extra,
            Size.x + 2 * (BuildData.HappinessRadiusX + extra), Size.y + 2 * (BuildData.HappinessRadiusY + extra));
        foreach (ITileSprite tile in buildings.AllTiles)
        {
            ITileBuilding b = tile as ITileBuilding;
            // The building itself is left out. Rect.Overlaps is strict, so a residence that only
            // touches the area's edge is not counted.
            if (b != null && b != this && b.BuildType == bType && area.Overlaps(b.RectSimple))
            {
                result.Add(b);
            }
        }
        return result;
    }

    public int GetEcology()
    {
        int eco = BuildData != null ? BuildData.Ecology : 0;
        // The bonus adds a rounded share of the base value: 10 with a bonus of 0.3 gives 10 + 3 =
        // 13.
        return eco + Mathf.RoundToInt(eco * GetGemEffectValue(GemsData.PropertyType.IncreaseEcologyBonus));
    }

    public TerritoryData GetTerritory()
    {
        return TerritoryData.GetTerritory(Position);
    }

    #endregion

    #region Ruby farm

    // The server's farm status: while is_progress holds the rubies are growing, otherwise they wait to be collected (the server
    // has given them: a grown farm keeps them until they are taken).
    public void RubyStatusGot(ALNOMEX.JsonObject json)
    {
        // A finished farm ignores new statuses until its rubies are collected, so their count
        // stays as it was.
        if (json == null || buildState == BuildingState.RUBY_FARM_PRODUCTION_COMPLETE)
        {
            return;
        }
        // Missing keys keep the earlier values.
        rubiesCount = json.GetInt("rubies", rubiesCount);
        rubiesCountNextLevel = json.GetInt("rubiesNextLevel", rubiesCountNextLevel);
        bool inProgress = json.GetBoolean("is_progress", buildState == BuildingState.RUBY_FARM_PRODUCTION);
        // A growing farm's timer is the status's: its growth time and the seconds left (the turtle's window shows them).
        if (inProgress)
        {
            StartTimer(BuildingState.RUBY_FARM_PRODUCTION, json.GetFloat("time_total"));
            // The WaitTime setter stores waitTime = total - left. A total of 86400 with 3600 left
            // gives waitTime 82800.
            WaitTime = json.GetFloat("time_left");
            return;
        }
        SetBuildState(BuildingState.RUBY_FARM_PRODUCTION_COMPLETE);
    }

    void CollectRubies()
    {
        if (rubiesCount > 0)
        {
            // No rubies adds nothing, but the farm still goes back to growing.
            DataCore.AddRubies(rubiesCount);
        }
        // Until the status arrives, the farm grows on the old timer values.
        SetBuildState(BuildingState.RUBY_FARM_PRODUCTION);
        // The next growth's timer is the server's status, as at the start.
        DailyBonusLoader.UpdateRubyFarmStatus();
    }

    public void ShowRubyFarmInfo()
    {
        WindowsController.EnqueueWindow(Prefabs.WndTurtleInfo, new GUIWndTurtleProgress.SetDataParam { tile = this });
    }

    #endregion

    #region Gems

    /// <summary>
    /// Empty slots are not counted.
    /// </summary>
    public int gemsCount { get { return gemStones.Count(g => g != null); } }

    // The sum of the alive gems' values; rent and collection-time gems act as multipliers, so those start from 1.
    public float GetGemEffectValue(GemsData.PropertyType type)
    {
        float sum = 0f;
        foreach (GemStone gem in gemStones)
        {
            if (gem != null)
            {
                sum += gem.GetEffectValue(type);
            }
        }
        switch (type)
        {
            case GemsData.PropertyType.IncreaseRent:
            case GemsData.PropertyType.DecreaseRentCollectionTime:
            case GemsData.PropertyType.DecreaseHappinessCollectionTime:
                // Two rent gems of 0.2 and 0.3 give 1.5, and no rent gem gives 1. Every other type
                // returns the plain sum, 0 without gems.
                return 1f + sum;
        }
        return sum;
    }

    public bool IsMaximumGemEffectValue(GemsData.PropertyType type)
    {
        float value = GetGemEffectValue(type);
        switch (type)
        {
            case GemsData.PropertyType.DecreaseProductionTime:
            case GemsData.PropertyType.DecreaseProductionCost:
            case GemsData.PropertyType.GiveMaxHappiness:
            case GemsData.PropertyType.Protection:
                // These four types are complete at 1. No other type ever reports its maximum.
                return value >= 1f;
        }
        return false;
    }

    public void RemoveGemStones()
    {
        for (int i = 0; i < gemStones.Length; i++)
        {
            GemStone gem = gemStones[i];
            // The slot is emptied before Deactivate, so the gem's deactivation already sees the
            // building without it.
            gemStones[i] = null;
            if (gem != null)
            {
                gem.Deactivate(this);
            }
        }
    }

    public List<string> GetAvailibleDropColectionsNames()
    {
        List<string> names = new List<string>();
        if (BuildData != null && BuildData.Items != null)
        {
            // The tool of a level comes with that level (all of them when there are more tools than levels), as the
            // residence window shows them.
            for (int i = 0; i < BuildData.Items.Count; i++)
            {
                // With 3 items, 3 upgrades and Level 1, items 0 and 1 drop. With 4 items and 3
                // upgrades, all four drop.
                if (i <= Level || BuildData.Items.Count > BuildData.Upgrades.Count)
                {
                    names.Add(BuildData.Items[i]);
                }
            }
        }
        return names;
    }

    #endregion

    #region Frame update

    DateTime lastUpdateTime;

    public void UpdateBuildProcess(float deltaTime)
    {
        // This time stamp is what ResumeAfterGamePause measures the gap from.
        lastUpdateTime = DateTime.Now;
        // The gems are walked over a copy of the slots, so slot changes made by a gem's Update do
        // not change which gems update this frame.
        foreach (GemStone gem in gemStones.ToArray())
        {
            if (gem != null)
            {
                gem.Update(this, deltaTime);
            }
        }

        if (BuildType == BuildingTypeEnum.RESIDENCE && !IsConstructingNotFinished)
        {
            // The loss is scaled by 1 - DecreaseHappinessLosing: a value of 0.5 halves it, and 1
            // or more stops it. Max(0, …) keeps a larger value from adding happiness.
            float loss = HAPPINESS_LOSS_PER_SECOND * deltaTime * (1f - GetGemEffectValue(GemsData.PropertyType.DecreaseHappinessLosing));
            happiness = Mathf.Clamp01(happiness - Mathf.Max(0f, loss));
            // The first house left with no happiness past the main tutorial starts the happy tutorial on it (in play).
            if (happiness <= 0f && DataCore.tutorialFinished && Tutorial.HappyTutorialStep == 0 && !Tutorial.HappyTutorialFinished && GameState.active is GameStatePlay)
            {
                SceneControl.Instance.tutorial.StartHappyTutorial(this);
            }
        }

        switch (buildState)
        {
            case BuildingState.CONSTRUCTING:
            case BuildingState.UPGRADING:
            case BuildingState.PRODUCTION:
            case BuildingState.RENT_COLLECTION:
            case BuildingState.HAPPINESS_PRODUCTION:
            case BuildingState.RESEARCH:
                waitTime += deltaTime;
                // A timer of zero length shows full progress.
                mBaloon.SetProgress(totalTime > 0f ? waitTime / totalTime : 1f);
                if (waitTime >= totalTime)
                {
                    // The end is clamped, so surplus time is dropped and not carried into the next
                    // timer.
                    waitTime = totalTime;
                    if (buildState == BuildingState.PRODUCTION)
                    {
                        FinishProduction();
                    }
                    else
                    {
                        // This relies on the enum order: each timed state's _COMPLETE member
                        // directly follows it, as CONSTRUCTING → CONSTRUCTING_COMPLETE and
                        // RENT_COLLECTION → RENT_COLLECTION_COMPLETE. Renumbering BuildingState
                        // breaks this step.
                        SetBuildState((BuildingState)((int)buildState + 1));
                    }
                }
                break;
            // The farm's time left runs down; at its end the server's status tells whether the rubies are grown.
            case BuildingState.RUBY_FARM_PRODUCTION:
                // The status is asked for once, in the frame that crosses the end. After that the
                // first test fails until a new timer starts.
                if (waitTime < totalTime && (waitTime += deltaTime) >= totalTime)
                {
                    DailyBonusLoader.UpdateRubyFarmStatus();
                }
                break;
        }
    }

    // Drives the timers of a building that has no AqBuilding of its own (which would drive them).
    class Ticker : MonoBehaviour
    {
        public TileBuilding owner;

        void Update()
        {
            if (owner != null)
            {
                owner.UpdateBuildProcess(Time.deltaTime);
            }
        }
    }

    // Time passed while the game was paused (no frames ran) is caught up in one step.
    public void ResumeAfterGamePause()
    {
        if (lastUpdateTime == default(DateTime))
        {
            return;
        }
        // Gaps of one second or less are left to the frames. A 300-second pause becomes one
        // 300-second step, which moves the state on at most once.
        float seconds = (float)(DateTime.Now - lastUpdateTime).TotalSeconds;
        if (seconds > 1f)
        {
            UpdateBuildProcess(seconds);
        }
    }

    #endregion

    #region Create, save, load

    protected void PostCreate(Vector2 position)
    {
        Position = position;
        InitSprites();
        // Residences and businesses start their timers at once. Other buildings only show the
        // balloon of their current state.
        if (BuildType == BuildingTypeEnum.RESIDENCE || BuildType == BuildingTypeEnum.BUSINESS)
        {
            StartWorking();
        }
        else
        {
            UpdateBaloon();
        }
        loaded = true;
    }

    public override void PostLoad()
    {
        InitSprites();
        if (visual != null)
        {
            // ApplyData bypasses SetBuildState, so the animator's level is set here instead.
            visual.SetAnimatorParam(AqBuilding.AnimationParamsEnum.Level, level);
        }
        // The balloon comes from the loaded state, and the research balloon may then take its
        // place.
        UpdateBaloon();
        UpdateQuestBuildingState();
        loaded = true;
    }

    // Checks the loaded values and puts right what a broken save left: level in range, known product and breakdown.
    public bool SavePatchSanityCheck()
    {
        bool ok = true;
        if (level < 0 || level > MaxLevel)
        {
            // An out-of-range level is clamped, and the result reports that something was
            // corrected.
            level = Mathf.Clamp(level, 0, MaxLevel);
            ok = false;
        }
        if (buildState == BuildingState.PRODUCTION || buildState == BuildingState.PRODUCTION_COMPLETE)
        {
            // A production, finished or not, without a known product goes back to IDLE.
            if (activeProduct == null)
            {
                SetBuildState(BuildingState.IDLE);
                ok = false;
            }
        }
        if (IsProductionBroken && activeBreakdown == null)
        {
            SetBuildState(BuildingState.IDLE);
            ok = false;
        }
        return ok;
    }

    public override bool Save(IStateWriteFlow flow)
    {
        // The base fields come first, and the order of every write below must match
        // TileBuildingData.Load exactly.
        base.Save(flow);
        BinaryWriter writer = flow.writer;
        writer.Write(id);
        writer.Write(level);
        writer.Write((int)buildState);
        writer.Write(waitTime);
        writer.Write(totalTime);
        writer.Write(happiness);
        writer.Write(BuildingLife);
        writer.Write(breakdownProtect);
        writer.Write(BreakdownProtectBought);
        // Only names are saved. A name that is no longer in the data loads as null.
        writer.Write(activeProduct != null ? activeProduct.Name : string.Empty);
        writer.Write(activeBreakdown != null ? activeBreakdown.Name : string.Empty);
        writer.Write(lastProductName ?? string.Empty);
        // Only the ticks are written, so the kind is lost and the loaded times are Unspecified.
        writer.Write(lastProductionStartTime.Ticks);
        writer.Write(lastProductionFinishTime.Ticks);
        writer.Write(questBuildingDataKey ?? string.Empty);
        writer.Write(rubiesCount);
        // The slot count is written first, then one string per slot, empty for an empty slot.
        writer.Write(gemStones.Length);
        foreach (GemStone gem in gemStones)
        {
            writer.Write(gem != null ? gem.Serialize() : string.Empty);
        }
        return true;
    }

    class TileBuildingData : TileData
    {
        public string id;
        public int level;
        public BuildingState buildState;
        public float waitTime;
        public float totalTime;
        public float happiness;
        public float life;
        public bool breakdownProtect;
        public bool breakdownProtectBought;
        public string product;
        public string breakdown;
        public string lastProduct;
        public DateTime lastStart;
        public DateTime lastFinish;
        public string questKey;
        public int rubies;
        public List<string> gems = new List<string>();

        public override void Load(IStateLoadContext context)
        {
            base.Load(context);
            BinaryReader reader = context.reader;
            id = reader.ReadString();
            level = reader.ReadInt32();
            buildState = (BuildingState)reader.ReadInt32();
            waitTime = reader.ReadSingle();
            totalTime = reader.ReadSingle();
            happiness = reader.ReadSingle();
            life = reader.ReadSingle();
            breakdownProtect = reader.ReadBoolean();
            breakdownProtectBought = reader.ReadBoolean();
            product = reader.ReadString();
            breakdown = reader.ReadString();
            lastProduct = reader.ReadString();
            lastStart = new DateTime(reader.ReadInt64());
            lastFinish = new DateTime(reader.ReadInt64());
            questKey = reader.ReadString();
            rubies = reader.ReadInt32();
            // Exactly as many gem strings are read as the save says, whatever GEM_SLOTS is now.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                gems.Add(reader.ReadString());
            }
        }
    }

    protected override TileData CreateLoadData()
    {
        return new TileBuildingData();
    }

    public override void ApplyData(ITileData data)
    {
        base.ApplyData(data);
        TileBuildingData d = (TileBuildingData)data;
        id = d.id;
        level = d.level;
        buildState = d.buildState;
        waitTime = d.waitTime;
        // Offline time is added only to a timer still running. Wait 100 of 600 after 1000 seconds
        // off becomes 600, and the next frame update completes it.
        totalTime = d.totalTime;
        // A running timer counts the time the game was off, as the buffs and quests take it off theirs on load.
        if (waitTime < totalTime) waitTime = Mathf.Min(totalTime, waitTime + Mathf.Max(0f, (float)SceneControl.Instance.coreTime.LastGameOffOnTimeoutSeconds));
        happiness = d.happiness;
        BuildingLife = d.life;
        breakdownProtect = d.breakdownProtect;
        BreakdownProtectBought = d.breakdownProtectBought;
        DataCore dc = DataCore.Instance;
        // Unknown names give null, and SavePatchSanityCheck then returns such a building to IDLE.
        activeProduct = !string.IsNullOrEmpty(d.product) && dc.productData.ContainsKey(d.product) ? dc.productData[d.product] : null;
        activeBreakdown = !string.IsNullOrEmpty(d.breakdown) && dc.breakdownData.ContainsKey(d.breakdown) ? dc.breakdownData[d.breakdown] : null;
        lastProductName = string.IsNullOrEmpty(d.lastProduct) ? null : d.lastProduct;
        lastProductionStartTime = d.lastStart;
        lastProductionFinishTime = d.lastFinish;
        // An empty key turns back into null, so IsQuestBuilding is false.
        questBuildingDataKey = string.IsNullOrEmpty(d.questKey) ? null : d.questKey;
        rubiesCount = d.rubies;
        // Saved gems beyond the slots are dropped. Slots with no saved gem keep the nulls from the
        // constructor.
        for (int i = 0; i < gemStones.Length && i < d.gems.Count; i++)
        {
            gemStones[i] = string.IsNullOrEmpty(d.gems[i]) ? null : GemStone.Deserialize(d.gems[i]);
        }
    }

    #endregion

    // The balloon over the building: what it shows, what a tap on it does, and its marker on the map.
    class Baloon : IBaloon
    {
        readonly TileBuilding owner;
        /// <summary>
        /// This is a single instance refilled by CopyFrom, so holders of it always see the current
        /// state.
        /// </summary>
        public readonly BaloonState state = new BaloonState();
        // A passing effect shown over the state's balloon (the happiness over a house); Empty ends it and gives the balloon back.
        BaloonTypeEnum effect = BaloonTypeEnum.Empty;
        bool shown = true;
        float progress;
        GameObject marker;
        BaloonTypeEnum markerType;

        public Baloon(TileBuilding owner)
        {
            this.owner = owner;
            state.Clear();
        }

        public void Setup(BaloonState newState, bool bForceVisible = false)
        {
            // The state is copied, so later changes to the caller's object do not reach the
            // balloon.
            state.CopyFrom(newState);
            effect = BaloonTypeEnum.Empty;
            // The flag from the parameter can only add forced visibility to what the new state
            // carries.
            state.forceVisible = state.forceVisible || bForceVisible;
            UpdateMarker();
        }

        public void Click()
        {
            if (canClick)
            {
                ShowClickEffect();
                // canClick has already checked that onClick is set.
                state.onClick();
            }
        }

        public void ShowClickEffect()
        {
            AudioManager.PlaySound(AudioManager.SoundID.BUTTON_CLICK);
        }

        public void SetProgress(float value)
        {
            progress = Mathf.Clamp01(value);
        }

        public Vector3 position { get { return owner.Transform != null ? owner.Transform.position + owner.BaloonPosition : owner.BaloonPosition; } }
        public Vector3 positionAjust { get { return owner.BaloonPosition; } }
        BaloonTypeEnum shownType { get { return effect != BaloonTypeEnum.Empty ? effect : state.type; } }
        /// <summary>
        /// The balloon is visible when it is shown or forced, and only while something is there to
        /// display.
        /// </summary>
        public bool isVisible { get { return (shown || state.forceVisible) && shownType != BaloonTypeEnum.Empty; } }
        public GameObject gameObject { get { return marker; } }
        public bool canClick { get { return isVisible && state.onClick != null; } }

        public void Show(bool show)
        {
            shown = show;
            UpdateMarker();
        }

        public void StartBaloonEffect(BaloonTypeEnum type, float wait, float fix)
        {
            effect = type;
            // Progress is the second argument over the third: 30 of 120 gives 0.25. A third
            // argument of zero or less shows full progress.
            progress = fix > 0f ? Mathf.Clamp01(wait / fix) : 1f;
            UpdateMarker();
        }

        public void UpdatePosition()
        {
            if (marker != null)
            {
                marker.transform.localPosition = owner.BaloonPosition;
            }
        }

        void UpdateMarker()
        {
            if (owner.Transform == null)
            {
                return;
            }
            // The marker is rebuilt only when the displayed type changes. Otherwise the same
            // object is reused.
            if (marker != null && markerType != shownType)
            {
                UnityEngine.Object.Destroy(marker);
                marker = null;
            }
            if (marker == null)
            {
                // Over a building's art, the game's hint bubbles: a product to collect, a product in progress, or a button to tap.
                markerType = shownType;
                // A building without AqBuilding art gets only a bare named object.
                if (owner.visual == null)
                    marker = new GameObject("baloon_" + markerType);
                else if (markerType == BaloonTypeEnum.CollectProduct && owner.ActiveProduct != null)
                    marker = HintCollectProducingItem.Show(owner, Click).gameObject;
                else if (markerType == BaloonTypeEnum.Producing && owner.ActiveProduct != null)
                    marker = HintProducingItem.Show(owner).gameObject;
                else if (state.onClick != null)
                {
                    // A sprite button with a collider, whose release calls Click, so a tap goes
                    // through the same canClick check.
                    marker = new GameObject("button_hint_" + owner.Name, typeof(tk2dSprite), typeof(BoxCollider), typeof(SpriteButton));
                    marker.GetComponent<SpriteButton>().onRelease = Click;
                }
                else
                    marker = new GameObject("baloon_" + markerType);
                // Parented under the building, so the marker moves with it.
                marker.transform.parent = owner.Transform;
            }
            // The marker is switched on or off by isVisible and then placed at the balloon height.
            marker.SetActive(isVisible);
            UpdatePosition();
        }
    }
}
