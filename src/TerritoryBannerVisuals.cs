/*
 * Keeps one set of pooled banner objects that mark the territories the player can buy next. A
 * static constructor hooks game start and stop. On start the single instance is created once,
 * subscribed to level-up and territory-open messages, and rebuilt. On stop its banners go back to
 * the pool. Each rebuild frees every banner, allocates one per candidate territory with Show, then
 * places it and sets its state with UpdateBanner, which needs both a stored position and an
 * existing banner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class TerritoryBannerVisuals {
    /// <summary>
    /// Single instance created on the first GamePlayStarted; the static members that use it throw a
    /// NullReferenceException until then.
    /// </summary>
    private static TerritoryBannerVisuals _visuals;

    internal const string ResourceName = "territoryMarkers";

    private Pool _factory;

    /// <summary>
    /// Active banners keyed by territory id; each value is a pool object held here until Clear
    /// returns it.
    /// </summary>
    private readonly Dictionary<int, TileHiddenTerritoryBannerTriState> _banners = new Dictionary<int, TileHiddenTerritoryBannerTriState>();

    private TerritoryBannerInfo _info;

    static TerritoryBannerVisuals() {
        GlobalMessenger.AddListener("GamePlayStarted", OnGamePlayStarted);
        GlobalMessenger.AddListener("GamePlayStopped", OnGamePlayStopped);
    }

    public TerritoryBannerVisuals(TerritoryBannerInfo info, Pool factory) {
        _factory = factory;
        _info = info;

        if (factory == null) {
            throw new ArgumentNullException("factory");
        }
        if (info == null) {
            throw new ArgumentNullException("info");
        }
        // This prototype check is why Show treats a missing component on an allocated object as an
        // invalid state.
        if (factory.Prototype.GetComponent<TileHiddenTerritoryBannerTriState>() == null) {
            throw new ArgumentException("Prototype must contains TileHiddenTerritoryBannerComponent component.", "factory");
        }
    }

    /// <summary>
    /// Точка для вызова статического конструктора.
    /// </summary>
    internal static void Init() {
        // Calling any static member runs the static constructor first, so calling this registers
        // the gameplay listeners; the body itself does nothing.
        GC.KeepAlive(null);
    }

    private static void OnGamePlayStarted() {
        if (_visuals == null) {
            _visuals = Create();
        }

        // Subscription and rebuild run on every start, not only when the instance is first
        // created.
        _visuals.Subscribe();
        _visuals.UpdateBanners();
    }

    private static void OnGamePlayStopped() {
        if (_visuals != null) {
            // Only the banners are released; the instance, its pool, its info and its message
            // listeners stay for the next start.
            _visuals.Clear();
        }
    }

    internal static Pool CreatePool() {
        // On phones the resource name gains a "_phone" suffix, giving "territoryMarkers_phone".
        return new Pool(
            CGResourceLoader.Load(ResourceName + (Utilities.isDevicePhone() ? "_phone" : string.Empty)) as GameObject,
            "Billboards"
        );
    }

    /// <summary>
    /// Создает объект.
    /// </summary>
    private static TerritoryBannerVisuals Create() {
        var info = new TerritoryBannerInfo();
        info.Load();

        var factory = CreatePool();

        return new TerritoryBannerVisuals(info, factory);
    }

    private void Subscribe() {
        MessengerBase<Action<int>>.AddListener("LevelUp", OnLevelup);
        MessengerBase<Action<int>>.AddListener("OpenTerritory", OnOpenTerritory);
    }

    public static void UpdateAllBanners() {
        // Requires that gameplay has started at least once, since _visuals is still null before
        // that.
        _visuals.UpdateBanners();
    }

    private void OnLevelup(int newLevel) {
        UpdateBanners();
    }

    private void OnOpenTerritory(int openedTerritoryId) {
        UpdateBanners();
    }

    private void UpdateBanners() {
        Clear();

        IEnumerable<TerritoryData> territories = TerritoryData.GetNeighborsToPurchasedTerritories();
        foreach (TerritoryData data in territories) {
            // The half-opened territory gets a hidden banner with no position or state, so it
            // stays in the dictionary but is not shown.
            if (data.id == Render.Getlayer_Ground().halfOpenedTerritoryID) {
                Show(data.id, false);
                continue;
            }

            Show(data.id, true);

            bool atThisLevel = DataCore.Instance.level >= data.level;

            // Reaching the level wins: a level 8 player on a level 7 territory gets CanBuyByCoins
            // even with a ruby price; below the level, a ruby price gives CanBuyByRubies and none
            // gives UnavailableByLevel.
            TileTerritoryBannerState state = (data.costRubies > 0)
                ? TileTerritoryBannerState.CanBuyByRubies
                : (atThisLevel ? TileTerritoryBannerState.CanBuyByCoins : TileTerritoryBannerState.UnavailableByLevel);

            if (state == TileTerritoryBannerState.CanBuyByRubies && atThisLevel) {
                state = TileTerritoryBannerState.CanBuyByCoins;
            }

            UpdateBanner(data.id, true, state);
        }
    }

    public void Clear() {
        foreach (KeyValuePair<int, TileHiddenTerritoryBannerTriState> badge in this._banners) {
            // Null entries are skipped rather than freed; the dictionary is emptied afterwards so
            // the ids can be allocated again.
            if (badge.Value != null) {
                badge.Value.Enabled = false;
                this._factory.Free(badge.Value.gameObject);
            }
        }

        this._banners.Clear();
    }

    public void Show(bool show) {
        foreach (KeyValuePair<int, TileHiddenTerritoryBannerTriState> badge in this._banners) {
            if (badge.Value != null) {
                badge.Value.Enabled = show;
            }
        }
    }

    public static void ShowBanners(bool show) {
        // Same precondition as UpdateAllBanners: _visuals must already exist.
        _visuals.Show(show);
    }

    public TileHiddenTerritoryBannerTriState Show(int territoryId, bool show) {
        TileHiddenTerritoryBannerTriState badge;

        // An existing banner is only toggled, so its level and name are set once per allocation.
        if (this._banners.TryGetValue(territoryId, out badge)) {
            badge.Enabled = show;

            return badge;
        }
        TerritoryData territory = TerritoryData.GetTerritory(territoryId);
        // Unknown ids allocate nothing and return null.
        if (territory == null) {
            return null;
        }

        GameObject bannerObject = this._factory.Allocate();
        badge = bannerObject.GetComponent<TileHiddenTerritoryBannerTriState>();
        if (badge == null) {
            throw new InvalidOperationException();
        }

        this._banners.Add(territoryId, badge);

        badge.Enabled = show;
        badge.Level = territory.level;
        bannerObject.name = "Level " + territory.level;
        return badge;
    }

    /// <summary>
    /// Обновляет положение и состояние баннера указанной территории.
    /// </summary>
    public void UpdateBanner(int territoryId, bool show = true, TileTerritoryBannerState state = TileTerritoryBannerState.UnavailableByLevel) {
        Vector2 position;
        // Without a stored position or an allocated banner the call does nothing, so Show must run
        // for the territory first.
        if (!_info.TryGetPosition(territoryId, out position)) {
            return;
        }

        TileHiddenTerritoryBannerTriState badge;
        if (!this._banners.TryGetValue(territoryId, out badge)) {
            return;
        }

        badge.gameObject.transform.position = AqGameMap.GameMapToWorld(DataCore.Layer.BUILDINGS, position);
        badge.Enabled = show;
        badge.SetState(state);
    }

    /// <summary>
    /// Устанавливает коорданаты для указанной территории
    /// </summary>
    public void SetBannerPosFromScreenCoord(Vector2 screenCoordinates) {
        // Coordinates are snapped to integer map cells; the point must lie in a known territory,
        // as t is used without a null check.
        Vector2 gameMap = AqGameMap.WorldToGameMapInt(screenCoordinates);

        TerritoryData t = TerritoryData.GetTerritory(gameMap);
        _info.SetupTerritory(t.id, gameMap);
        // Default arguments show the banner in the UnavailableByLevel state until the next
        // rebuild.
        UpdateBanner(t.id);
    }
}
