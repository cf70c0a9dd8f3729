/*
 * Contract for a placed building on the tile map, building on the tile sprite, tile object and
 * IHasRect contracts. It exposes state queries, start calls for construction, upgrade, production,
 * research and rent collection, breakdown handling, highlighting and edit lighting, quest-building
 * links, animation control, and events for position, rotation and build-state changes.
 * IconPressedDelegate is a parameterless void callback type declared alongside it.
 */
using QuadTreeLib;
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void IconPressedDelegate();

/// <summary>
/// ITileSprite already extends ITileObject and IHasRect, so listing them again adds no members.
/// </summary>
public interface ITileBuilding : ITileSprite, ITileObject, IHasRect
{
    bool CheckId(string id);
    string id { get; }

    BreakdownData             ActiveBreakdown { get; }
    ProductData               ActiveProduct { get; }
    string                    BreakdownDescription { get; }
    string                    BreakdownImage { get; }
    string                    BreakdownName { get; }
    bool                      BreakdownProtect { get; set; }
    void                      BreakDown();
    float                     BuildingLife { get; }
    int                       BuildRentCoinsProfit(int levelToCheck);
    /// <summary>
    /// Holds a BuildingState value; activities pair an in-progress state with a complete state, for
    /// example PRODUCTION 7 and PRODUCTION_COMPLETE 8.
    /// </summary>
    BuildingState             BuildState { get; }
    IBaloon                   baloon { get; }
    Vector3                   BaloonPosition { get; }
    void                      ClearPaddingSprites();
    void                      DebugDraw();
    void                      DoCollectCoins(int costValue);
    /// <summary>
    /// Both parameters are optional; a call with none passes RESIDENCE and forceUpdateList as
    /// false.
    /// </summary>
    List<ITileBuilding>       GetBuildingsInHappyRadius(BuildingTypeEnum bType = BuildingTypeEnum.RESIDENCE, bool forceUpdateList = false);
    RectInt                   GetRectInt();
    float                     Happiness { get; set; }
    string                    QuestBuildingDataKey { get; }
    void                      HighlightBuilding_Enter();
    void                      HighlightBuilding_Leave();
    void                      HighlightBuilding_Update();
    void                      Highlight(bool highlight);
    void                      SetLandmarkMode(bool landmarkMode);
    bool                      IsConstructing { get; }
    bool                      IsResearching { get; }
    bool                      IsConstructingOrUpgrading { get; }
    bool                      CanShowProductionDetails { get; }
    bool                      CanStartUpgradeNow { get; }
    bool                      IsConstructingNotFinished { get; }
    bool                      IsProductionBuildingCanMakeProduct { get; }
    bool                      IsProductionBroken { get; }
    bool                      IsProdutionInProgress { get; }
    bool                      IsAbleToMove { get; }
    bool                      IsUpgrading { get; }
    bool                      IsWaitingForOpening { get; }
    bool                      IsWaitingForProductCollect { get; }
    DateTime                  LastProductionStartTime { get; }
    DateTime                  LastProductionFinishTime { get; }
    string                    LastProductName { get; }
    void AsQuestBuilding(string questBuildingDataKey);
    void UpdateQuestBuildingState();
    bool IsQuestBuilding { get; }
    bool IsQuestBuildingAndAccessible { get; }
    /// <summary>
    /// Each event passes the building that changed, so one handler can serve many buildings.
    /// </summary>
    event Action<ITileBuilding> PositionChanged;
    event Action<ITileBuilding> RotationChanged;
    event Action<ITileBuilding> BuildStateChanged;
    void ResumeAfterGamePause();
    void SetEditLightLayerColorIndividualy();
    void ShowQuestBuildingInfo();
    void ShowSelfRadius(bool bShow);
    void StartConstructing(bool fromStorage = false);
    void StartPreparingBuilding();
    void StartProduction(string productName);
    void StartRentCollection();
    void StartResearch();
    void StartUpgrade();
    float TotalTime { get; }
    void UpdateEditLightLayer();
    float WaitTime { get; set; }
    
    #region ITileBuilding
    void PauseAnimation();
    void PlayAnimation();
    void ResumeAnimation();
    void UpdateBuildProcess(float deltaTime);
    /// <summary>
    /// A call without arguments passes useInventoryItems as false.
    /// </summary>
    void FixProductionBreakdown(bool useInventoryItems = false);
    void UpdateBaloonPosition();
    #endregion
}
