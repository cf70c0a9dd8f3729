/*
 * Static helpers for the UFO quest line, shared by the map and the UFO windows. They find the UFO
 * building tile by name and count bays by state. They check whether stock covers a quest, clear
 * the map area once the quest line is finished, pay random prizes when bays open, and route a bay
 * to the load window, its dialogue or its task list. Quest data is always read through DataCore's
 * quest manager, and product counts through productStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class UFOUtility
{
    public const string UFO_TILE_NAME = "quest_house12";
    public const int UFO_LAB_LEVEL = 2;

    public const float UFO_POSITION_X = 68f;
    public const float UFO_POSITION_y = 50f;
    /// <summary>
    /// Prize ranges given as fractions of a quest's total skip cost: 3–8 % of it paid in rubies, or
    /// 5–10 % of it paid as coins.
    /// </summary>
    private const float MIN_RUBY_PRIZE_FROM_SKIP_COST = 0.03f;
    private const float MAX_RUBY_PRIZE_FROM_SKIP_COST = 0.08f;
    private const float MIN_COINS_PRIZE_FROM_SKIP_COST = 0.05f;
    private const float MAX_COINS_PRIZE_FROM_SKIP_COST = 0.10f;

    private static ITileBuilding _ufoTile;

    public static ITileBuilding getUFOTile
    {
        get
        {
            // The cached tile is searched for again when it is missing or its Transform is gone,
            // which is the case once the building has been destroyed.
            if (_ufoTile == null || (_ufoTile.Transform == null))
            {
                _ufoTile = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
                    x => x.Name == UFO_TILE_NAME);
            }
            return _ufoTile;
        }
    }

    private static QuestManager _questManager
    {
        get
        {
            return DataCore.questCore;

        }
    }

    public static int CountNewBays()
    {
        int count = 0;
        foreach (IQuest q in _questManager.quests)
        {
            // Counts active UFO quests that are still NEW, meaning the bay hasn't been opened yet,
            // and that aren't already complete.
            if (q.isUFOQuest &&
                q.state == QuestManager.eState.NEW &&
                !_questManager.completeQuests.Contains(q.name))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// True as soon as any unfinished active UFO quest has every product in stock. A quest with no
    /// tasks counts as ready.
    /// </summary>
    public static bool IsHasCompletedBay()
    {
        bool res = false;
        foreach (IQuest q in _questManager.quests)
        {
            if (!q.isUFOQuest || _questManager.completeQuests.Contains(q.name))
                continue;
            bool readyComplete = true;
            for (int i = 0; i < q.tasks.Count; ++i)
            {
                IQuestTask task = q.tasks[i];
                int haveProductCount = 0;
                if (DataCore.Instance.productStorage.ContainsKey(task.destID))
                    haveProductCount = DataCore.Instance.productStorage[task.destID];
                if (haveProductCount < task.count)
                {
                    readyComplete = false;
                    break;
                }
            }
            if (readyComplete)
            {
                res = true;
                break;
            }
        }
        return res;
    }

    public static void SetUFOLevel()
    {
        // Unlike the other lookups, this one applies only to a TileBuilding; any other kind of
        // tile is left unchanged.
        var ufoTile = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(x => x.Name == UFO_TILE_NAME) as TileBuilding;
        if (ufoTile != null)
            ufoTile.Level = 1;
    }

    public static void RemoveUFOBuildingFromScene()
    {
        if (DataCore.Instance != null)
        {
            ITileBuilding ufoBuilding = Render.Getlayer_Buildings().FindFirstTile<ITileBuilding>(
            x => x.Name == UFO_TILE_NAME);
            if (ufoBuilding != null)
                ufoBuilding.Destroy();
        }
        // Resetting the flag lets TryClearPlaceForUFO clear the area again later.
        DataVault.SetValue(UFO_RECT_CLEARED_KEY, false);
    }

    /// <summary>
    /// Looks at quest data, not only active quests, so a UFO quest that hasn't started yet still
    /// counts as unfinished. With no UFO quests at all, the result is true.
    /// </summary>
    public static bool TestForCompletion()
    {
        bool allQuestsCompleted = true;
        if (DataCore.Instance == null || DataCore.questCore == null) return false;
        foreach (var qd in DataCore.questCore.questDatas)
        {
            if (!qd.Value.isUFOQuest || DataCore.questCore.completeQuests.Contains(qd.Key))
                continue;
            allQuestsCompleted = false;
            break;
        }
        return allQuestsCompleted;
    }

    private const string UFO_RECT_CLEARED_KEY = "ufo_rect_cleared";

    public static void TryClearPlaceForUFO()
    {
        // Runs only once: when the UFO quest line is finished and the area hasn't been cleared
        // yet.
        if (DataVault.GetBoolean(UFO_RECT_CLEARED_KEY) == false && DataCore.Instance != null && DataCore.questCore.gameProgress.isUFOFinished())
        {
            var layer = Render.Getlayer_Buildings();
            var ufoTile = layer.FindFirstTile<ITileBuilding>(x => x.Name == UFO_TILE_NAME);
            if (ufoTile == null) return;
            DataCore.Instance.ClearMapRect((int)ufoTile.Position.x, (int)ufoTile.Position.y,
                (int)ufoTile.Size.x, (int)ufoTile.Size.y);
            var ufoRect = new Rect(ufoTile.Position, ufoTile.Size);
            // Any building that overlaps the UFO's rectangle, except the UFO itself, goes back to
            // the player's storage and is removed from the map.
            var occupantTiles = layer.AllTiles.Where(tile =>
                ufoRect.Overlaps(new Rect(tile.Position, tile.Size))).ToList();
            occupantTiles.ForEach(tile =>
            {
                if (tile.Name == UFO_TILE_NAME) return;
                DataCore.AddBuildingToStorage(tile.Name, 1);
                tile.Destroy();
            });
            DataVault.SetValue(UFO_RECT_CLEARED_KEY, true);
        }
    }

    public static void DeliverPrize(IQuest quest, Action onComplete)
    {
        int rubiesCost = 0;
        foreach (IQuestTask task in quest.tasks)
        {
            rubiesCost += task.costSkip;
        }
        // The integer overload's upper bound is exclusive, so rand is 0, 1 or 2: coins, rubies or
        // a gem.
        int rand = UnityEngine.Random.Range(0, 3);
        int prize = 0;
        CurrencyType ct = CurrencyType.NONE;
        switch (rand)
        {
            case 0:
                // With a skip cost of 100, the coin branch rounds 100 × (0.05–0.10) to between 5
                // and 10, then multiplies by RubiesToCoins. The ruby branch below gives 3 to 8
                // rubies in the same way.
                prize = DataCore.RubiesToCoins * Mathf.RoundToInt(rubiesCost * UnityEngine.Random.Range(MIN_COINS_PRIZE_FROM_SKIP_COST, MAX_COINS_PRIZE_FROM_SKIP_COST));
                GUIWndMoneyToUser.Show(new Price(MoneyType.COINS, prize), onComplete);
                ct = CurrencyType.CURRENCY_COINS;
                break;
            case 1:
                prize = Mathf.RoundToInt(rubiesCost * UnityEngine.Random.Range(MIN_RUBY_PRIZE_FROM_SKIP_COST, MAX_RUBY_PRIZE_FROM_SKIP_COST));
                GUIWndMoneyToUser.Show(new Price(MoneyType.RUBIES, prize), onComplete);
                ct = CurrencyType.CURRENCY_RUBIES;

                break;
            case 2:
                DataCore.Instance.SpawnGemStone(GemsData.GemSpawnEvents.UFOOpenBay, onComplete);
                // A gem has no amount of its own; 1 is recorded for analytics.
                prize = 1;
                ct = CurrencyType.CURRENCY_GEM;
                break;
        }

        Analytics.UFoOpenBay(quest.name, ct, prize);
    }

    public static void ShowUFOBayWin(IQuest quest, Action onComplete = null)
    {
        // The caller's callback is wrapped to run when the opened window closes, so it fires once
        // the player leaves the load or tasks window.
        Action<GUIWindow> onWindowClosed = onComplete != null ? new Action<GUIWindow>((a) => onComplete()) : null;
        if (IsBayReadyToLoad(quest.name))
        {
            WindowsController.EnqueueWindow(Prefabs.WndUFOLoad, quest, true, onWindowClosed);
        }
        else if (!quest.preDialogueViewed && quest.HasDialog())
        {
            quest.preDialogueViewed = true;
            GUIWndDialog.ShowOver(quest.dialogStart, quest.name, 0, null, () => ShowUFOBayWin(quest, onComplete));
        }
        else
        {
            WindowsController.EnqueueWindow(Prefabs.WndUFOTasks, quest, true, onWindowClosed);
        }
    }

    public static void ShowUFO()
    {
        TileBuilding ufoBuilding = Render.Getlayer_Buildings().FindFirstTile<TileBuilding>(x => x.Name == UFO_TILE_NAME);
        if (ufoBuilding != null)
        {
            TerritoryData td = ufoBuilding.GetTerritory();
            if (td != null)
            {
                // While the UFO's territory hasn't been purchased, the camera goes to the building
                // and an arrow points at it instead of opening the window.
                if (td.purchased == false)
                {
                    SceneControl.Instance.MoveCamToBuilding(ufoBuilding);
                    Render.Instance.MakeArrowForTile(ufoBuilding);
                }
                else
                {
                    GUIWndUFO.Show();
                }
            }
        }
    }

    public static bool TryCompleteUFOQuest(IQuest quest)
    {
        bool tryComplete = quest.TryComplete();
        if (tryComplete)
        {
            Analytics.QuestComplete(quest.name);
            // The end dialogue, if the quest has one, appears only after the completion window has
            // closed.
            WindowsController.EnqueueWindow(Prefabs.WndQuestComplete, quest, true,
               a =>
               {
                   if (!string.IsNullOrEmpty(quest.dialogEnd))
                       GUIWndDialog.ShowOver(quest.dialogEnd, quest.name);
               });
            // Follow-up quests are added before the finished quest is destroyed.
            DataCore.questCore.AddNewQuests();
            quest.Destroy();
        }
        return tryComplete;
    }

    /// <summary>
    /// Applies the same rule as the window's private check: the quest must be active and every
    /// task's product count must be met.
    /// </summary>
    public static bool IsBayReadyToLoad(string id)
    {
        QuestManager quests = DataCore.questCore;
        bool res = false;
        if (quests.quests.IsExists(id))
        {
            res = true;
            IQuest q = quests.quests.Find(x => x.name == id);
            foreach (IQuestTask task in q.tasks)
            {
                int haveProductCount = 0;
                if (DataCore.Instance.productStorage.ContainsKey(task.destID))
                    haveProductCount = DataCore.Instance.productStorage[task.destID];
                if (haveProductCount < task.count)
                    res = false;
            }
        }
        return res;
    }

    public static bool IsLabResearched()
    {
        // Research counts as done from UFO_LAB_LEVEL, which is 2. SetUFOLevel only raises the tile
        // to 1.
        return getUFOTile.Level >= UFO_LAB_LEVEL;
    }

    public static bool IsNeedToShowBaloon(ITileBuilding tile)
    {
        if (DataCore.Instance != null)
        {
            // A balloon is shown only over the UFO tile, below lab level, once the UFO quest line
            // is finished.
            return tile.Name == UFO_TILE_NAME && tile.Level < UFO_LAB_LEVEL && DataCore.questCore.gameProgress.isUFOFinished();
        }
        return false;
    }
    /// <summary>
    /// Tops up storage so that each UFO product reaches the total needed across the unfinished UFO
    /// quests: the active ones, or all of them when allquests is set. For example, needs of 4 and 3
    /// against a stock of 5 add 2. Only UFOProduct tasks count, and stock that already covers the
    /// need is left alone.
    /// </summary>
    public static void AddProducts(bool allquests = false)
    {
        Dictionary<string, int> extraPorducts = new Dictionary<string, int>();
        foreach (var item in _questManager.questDatas)
        {
            QuestData data = item.Value;
            if (_questManager.completeQuests.Contains(data.name) || !data.isUFOQuest)
                continue;

            if (allquests || _questManager.quests.Find(x => x.name == data.name) != null)
            {
                foreach (string taskName in data.tasks)
                {
                    TaskData td = _questManager.taskDatas[taskName];
                    if (td.type == TaskData.eTaskType.UFOProduct)
                    {
                        if (extraPorducts.ContainsKey(td.destID))
                        {
                            extraPorducts[td.destID] += td.count;
                        }
                        else
                        {
                            extraPorducts.Add(td.destID, td.count);
                        }
                    }
                }
            }
        }
        foreach (var product in extraPorducts)
        {
            int countOfProducts = product.Value - DataCore.Instance.productStorage[product.Key];
            if (countOfProducts >= 1)
            {
                DataCore.AddProductToStorage(product.Key, countOfProducts);
            }
        }
        // Sets the storage capacity to a fixed 5000 cells, whatever it was before.
        DataCore.Instance.availibleStorageCells = 5000;
    }
}
