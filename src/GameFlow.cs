/*
 * Turns gameplay notifications into configured reactions and broadcasts. Each public On... hook
 * broadcasts a Messenger message, may update Achievements, and passes its event type and a string
 * parameter to ProcessEvent. ProcessEvent walks the Events table, normally filled by LoadFromAsset
 * from a binary asset. It checks each matching event's actions against their conditions and runs
 * permitted ones through RunAction, which starts social posts, plays comix or changes quest
 * buildings. A played comix reports back through OnComixPlayed, so a finished comix can trigger
 * further table entries.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GameFlow : ScriptableObject
{
    /// <summary>
    /// Passed to GenericFileChecked on both save and load, so a file written by SaveToFile is read
    /// with the same value.
    /// </summary>
    private const int FileMagic = 0xABCD;

    /// <summary>
    /// The rule table; matched against every hook call in list order.
    /// </summary>
    public List<GameFlowEvent> Events { get; set; }

    public GameFlow()
    {
        Events = new List<GameFlowEvent>();
    }

    public void OnLevelUp()
    {
        ALNOMEX.Log.Write("GameFlow", "OnLevelUp");
        // The event parameter is the new level as text, so an event with Parameter "5" fires only
        // on reaching level 5.
        ProcessEvent(GFEventType.OnLevelUp, DataCore.Instance.level.ToString());
        Messenger<int>.Broadcast("LevelUp", DataCore.Instance.level);
    }

    public void OnQuestCompleted(string questName, bool isMiniQuest)
    {
        ProcessEvent(GFEventType.OnQuestCompleted, questName);
        Messenger<string>.Broadcast("QuestCompleted", questName);
        // Mini quests still fire events and the broadcast but do not set an achievement value.
        if (!isMiniQuest)
            Achievements.SetValue(questName, 1);
    }

    public void OnAchievementRecieved(string achievementName)
    {
        ProcessEvent(GFEventType.OnAchievementRecieved, achievementName);
        Messenger<string>.Broadcast("AchievementRecieved", achievementName);
    }

    public void OnAchievementProgress(string achievementName, float progress)
    {    
        ProcessEvent(GFEventType.OnAchievementProgress, achievementName);
        Messenger<string, float>.Broadcast("AchievementRecieved", achievementName, progress);
    }

    public void OnBuildingUpgrade(string buildingName)
    {    
        ProcessEvent(GFEventType.OnBuildingUpgrade, buildingName);
        Messenger.Broadcast("BuildingUpgrade");
    }

    public void OnRubiesUsed(int count)
    {
        ProcessEvent(GFEventType.OnRubiesUsed, count.ToString());
        Messenger.Broadcast("RubiesUsed");
        Achievements.AddToValue("rubies.used", count);
    }

    public void OnRubiesAdd(int count)
    {
        ProcessEvent(GFEventType.OnRubiesAdd, count.ToString());
        Messenger.Broadcast("RubiesAdd");
        // Two broadcasts under the same name: one without arguments and one carrying the count.
        Messenger<int>.Broadcast("RubiesAdd", count);
    }

    public void OnResearchComplete(string researchName)
    {
        ProcessEvent(GFEventType.OnResearchComplete, researchName);
        Messenger<string>.Broadcast("ResearchComplete", researchName);
        Achievements.AddToValue("research", 1);
        Achievements.SetValue(researchName, 1);
    }

    public void OnProductionBuildingComplete(string buildingName)
    {
        ProcessEvent(GFEventType.OnProductionBuildingComplete, buildingName);
        Messenger<string>.Broadcast("ProductionBuildingComplete", buildingName);
    }

    /// <summary>
    /// Unlike most hooks, this one does not call ProcessEvent, so no table entry can react to it.
    /// </summary>
    public void OnProductionBuildingFix(string buildingName)
    {
        Messenger<string>.Broadcast("ProductionBuildingFix", buildingName);
        Achievements.AddToValue("fixes", 1);
    }

    /// <summary>
    /// Does not call ProcessEvent; it only broadcasts and adds 1 to both the total production
    /// counter and the counter named after the production.
    /// </summary>
    public void OnProductionComplete(string production)
    {
        Messenger<string>.Broadcast("ProductionComplete", production);
        Achievements.AddToValue("production", 1);
        Achievements.AddToValue(production, 1);
    }

    public void OnBuildingComplete(string buildingName)
    {
        ProcessEvent(GFEventType.OnBuildingComplete, buildingName);
        Messenger<string>.Broadcast("BuildingComplete", buildingName);
    }

    /// <summary>
    /// Called only from the PlayComix completion path, once the scene controller is present.
    /// </summary>
    private void OnComixPlayed(string comixName)
    {
        ProcessEvent(GFEventType.OnComixPlayed, comixName);
        Messenger<string>.Broadcast("ComixPlayed", comixName);
    }
    #region IO jazz

    public void SaveToFile(string fileName)
    {
        // Layout: event count, then per event int type, string parameter, bool exclusive flag and
        // action count; per action int type, string parameter and condition count; per condition
        // int type and bool value. LoadFromAsset reads the same fields in the same order.
        using (BinaryWriter bw = new BinaryWriter(new MemoryStream()))
        {
            bw.Write(Events.Count);
            foreach (var gameFlowEvent in Events)
            {
                bw.Write((int)gameFlowEvent.Type);
                bw.Write(gameFlowEvent.Parameter);
                bw.Write(gameFlowEvent.ExclusiveAction);

                bw.Write(gameFlowEvent.Actions.Count);
                foreach (var gameFlowAction in gameFlowEvent.Actions)
                {
                    bw.Write((int)gameFlowAction.Type);
                    bw.Write(gameFlowAction.Parameter);

                    bw.Write(gameFlowAction.Conditions.Count);
                    foreach (var gameFlowCondition in gameFlowAction.Conditions)
                    {
                        bw.Write((int)gameFlowCondition.Type);
                        bw.Write(gameFlowCondition.Value);
                    }
                }
            }

            GenericFileChecked.SaveTo(fileName, bw, FileMagic);
        }
    }

    public void LoadFromAsset(TextAsset asset)
    {
        // The second argument and FileMagic must match what SaveToFile passed for the data to read
        // back.
        using (BinaryReader br = GenericFileChecked.ReadFrom(asset.bytes, true, FileMagic))
        {
            int eventsCount = br.ReadInt32();
            for (int i = 0; i < eventsCount; i++)
            {
                // Table objects are ScriptableObjects, so they are made with CreateInstance and
                // not new.
                GameFlowEvent gameFlowEvent = CreateInstance<GameFlowEvent>();
                gameFlowEvent.Type = (GFEventType)br.ReadInt32();
                gameFlowEvent.Parameter = br.ReadString();
                gameFlowEvent.ExclusiveAction = br.ReadBoolean();

                int actionsCount = br.ReadInt32();
                for (int j = 0; j < actionsCount; j++)
                {
                    GameFlowAction gameFlowAction = CreateInstance<GameFlowAction>();
                    gameFlowAction.Type = (GFActionType)br.ReadInt32();
                    gameFlowAction.Parameter = br.ReadString();

                    int conditionsCount = br.ReadInt32();
                    for (int h = 0; h < conditionsCount; h++)
                    {
                        GameFlowCondition gameFlowCondition = CreateInstance<GameFlowCondition>();
                        gameFlowCondition.Type = (GFConditionType)br.ReadInt32();
                        gameFlowCondition.Value = br.ReadBoolean();
                        gameFlowAction.Conditions.Add(gameFlowCondition);
                    }

                    gameFlowEvent.Actions.Add(gameFlowAction);
                }

                // Loaded events are appended to whatever Events already holds.
                Events.Add(gameFlowEvent);
            }
        }
    }

    #endregion

    void ProcessEvent(GFEventType gameFlowEventType, string param)
    {
        foreach (GameFlowEvent gameFlowEvent in Events)
        {
            // An empty Parameter on the event matches any parameter of this type; otherwise it
            // must equal the hook's parameter exactly.
            if (gameFlowEvent.Type == gameFlowEventType && (string.IsNullOrEmpty(gameFlowEvent.Parameter) || gameFlowEvent.Parameter == param))
            {
                foreach (GameFlowAction gameFlowAction in gameFlowEvent.Actions)
                {
                    bool isActionPermited = true;

                    foreach (GameFlowCondition gameFlowCondition in gameFlowAction.Conditions)
                    {
                        // Every condition must equal its expected Value; the first mismatch blocks
                        // the action. For example, a PlayerBoughtRubies condition with Value false
                        // lets the action run only for players who have not bought rubies.
                        if (GetEnvironmentFlag(gameFlowCondition.Type, param) != gameFlowCondition.Value)
                        {
                            isActionPermited = false;
                            break;
                        }
                    }

                    if (isActionPermited)
                    {
                        RunAction(gameFlowAction.Type, gameFlowAction.Parameter, param);

                        // Stops this event after its first permitted action; later events in
                        // Events are still checked.
                        if (gameFlowEvent.ExclusiveAction)
                            break;
                    }
                }
            }
        }
    }

    bool GetEnvironmentFlag(GFConditionType conditionType, string eventParam)
    {
        // Condition types not listed below read as false.
        bool result = false;
        switch (conditionType)
        {
            case GFConditionType.PlayerBoughtRubies:
                result = DataCore.Instance.playerBoughtRubies;
                break;
            case GFConditionType.PlayerUsedRubies:
                result = DataCore.Instance.playerUsedRubiesAfterBought;
                break;
        }
        return result;
    }

    static void TryStartSocialActivity(SocialActivityType type, Dictionary<string, string> parameters = null, bool? enableOverride = null)
    {
        ALNOMEX.Log.Write("GameFlow", "TryStartSocialActivity type={0} enableOverride={1}", type, enableOverride);
        Core.SocialManager.StartActivity((uint)type, parameters, enableOverride);
    }

    void RunAction(GFActionType actionType, string funcParam, string eventParam)
    {
        switch (actionType)
        {
            case GFActionType.PlayComix:
                PlayComix(funcParam);
                break;
            case GFActionType.ShowRateUs:
                RateUs.ShowWindow();
                break;
            case GFActionType.PostLevelUp:
                {
                    // Posts a level-up only when DataCore exists and the level is above 2;
                    // eventParam is the level text supplied by OnLevelUp.
                    if (DataCore.isDataCoreCreated() == true && DataCore.Instance.level > 2)
                    {
                        Dictionary<string, string> Parameters = new Dictionary<string, string>();
                        Parameters.Add("level", eventParam);
                        TryStartSocialActivity(SocialActivityType.LevelUp, Parameters);
                    }
                }
                break;
            case GFActionType.PostMainQuestComplete:
                {
                    Dictionary<string, string> Parameters = new Dictionary<string, string>();
                    Parameters.Add("quest", eventParam);
                    TryStartSocialActivity(SocialActivityType.MainQuestComplete, Parameters);
                }
                break;
            case GFActionType.PostResearchComplete:
                {
                    Dictionary<string, string> Parameters = new Dictionary<string, string>();
                    Parameters.Add("technology", eventParam);
                    TryStartSocialActivity(SocialActivityType.TechResearchComplete, Parameters);
                }
                break;
            case GFActionType.PostNewBuildingComplete:
                {
                    Dictionary<string, string> Parameters = new Dictionary<string, string>();
                    Parameters.Add("building", eventParam);
                    TryStartSocialActivity(SocialActivityType.NewBuildingComplete, Parameters);
                }
                break;
            case GFActionType.PostProductionBuildingComplete:
                {
                    Dictionary<string, string> Parameters = new Dictionary<string, string>();
                    Parameters.Add("building", eventParam);
                    TryStartSocialActivity(SocialActivityType.ProductionBuildingComplete, Parameters);
                }
                break;
            case GFActionType.QuestBuildingCaveLevelUp:
                {
                    // Raises that building from level 0 to 1; at any other level it is left
                    // unchanged.
                    ITileBuilding building = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(e => e.Name == "quest_house22");
                    if (building != null && building.Level == 0)
                    {
                        TileBuilding tileBuilding = building as TileBuilding;
                        tileBuilding.Level = 1;
                    }
                }
                break;
            case GFActionType.QuestBuildingCaveHideEyes:
                {
                    TileBuilding building = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(e => e.Name == "quest_house1") as TileBuilding;
                    // Unlike the branch above, the level is set to 2 whatever it was before.
                    if (building != null)
                    {
                        building.Level = 2;
                    }
                }
                break;
            case GFActionType.PostBuildingUpgrade:
                {
                    Dictionary<string, string> Parameters = new Dictionary<string, string>();
                    Parameters.Add("building", eventParam);
                    TryStartSocialActivity(SocialActivityType.BuildingUpgrade, Parameters);
                }
                break;
        }
    }

    /// <summary>
    /// Built-in comix play at once; any other comix first needs its content bundle, and if loading
    /// fails nothing is played or reported.
    /// </summary>
    void PlayComix(string comixName)
    {
        System.Action playComixAction = () =>
        {
            RunSubsceneTask task = CreateInstance<RunSubsceneTask>();
            task.SetSubscene(comixName);
            task.Finished += () =>
            {
                // The predicate returns true without reporting while SceneControl.Instance is
                // null; once the instance exists it calls OnComixPlayed a single time and returns
                // false.
                Timer.WaitWhile(() =>
                {
                    if (SceneControl.Instance == null)
                        return true;

                    OnComixPlayed(comixName);
                    return false;
                }, 0.1f);
            };
            // Playback is queued as a task, not run directly, and analytics records the start when
            // it is queued.
            Core.TaskManager.AddToQueue(task, 1);
            Analytics.ComixStart(comixName);
        };

        if (SceneControl.IsBuildInComix(comixName))
        {
            playComixAction();
        }
        else
        {
            GUIWndContentLoad.CheckAndLoadComixBundle(loaded =>
            {
                if (loaded)
                {
                    playComixAction();
                }
            });
        }
    }
}
