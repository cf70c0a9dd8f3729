/*
 * Fills the humans layer with people standing on cells that dataCore reports as free for humans,
 * and hands the current non-canceled quests to them. GeneratePeople runs on the initial fill. When
 * regeneration is forced or flagged through SetNeedRegenerateHumans, it repositions and tops up
 * the crowd; otherwise it keeps existing humans where they are. The flag is cleared after each
 * run. RefreshMiniQuests only reconciles quests, spawning humans for a shortfall without moving
 * the others. Cells are carried as single indices y * MAP_SIZE + x.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ALNOMEX;

public class TileLayerHumans : TileLayer
{
    public static class Factory
    {
        internal static TileLayerHumans Construct(Vector2 LayerPosition)
        {
            return new TileLayerHumans(LayerPosition);
        }
    }

    /// <summary>
    /// Starts true so the first GeneratePeople places everyone afresh.
    /// </summary>
    protected bool isNeedRegenerateHumans = true;
    protected TileLayerHumans(Vector2 Position)
        : base(Position, DataCore.Layer.HUMANS)
    {
    }

    public void SetNeedRegenerateHumans()
    {
        isNeedRegenerateHumans = true;
    }

    public override void InitialFillLayer(Vector2 StartPos)
    {
        base.InitialFillLayer(StartPos);
        GeneratePeople();
    }

    private IEnumerable<IQuest> GetValidMiniQuests()
    {
        return dataCore.questManager.quests.GetMiniQuests()
            .Where(q => q.isMiniQuest && (q.cancelable == null || !q.cancelable.Canceled));
    }

    private IEnumerable<IQuest> GetValidQuests()
    {
        // A quest is valid when it has no cancelable or its cancelable is not canceled.
        return dataCore.questManager.quests
            .Where(q => q.cancelable == null || !q.cancelable.Canceled);
    }

    private IEnumerable<IQuest> GetHumanQuests()
    {
        return this.GetValidQuests();
    }

    public void RefreshMiniQuests()
    {
        var humansQuests = new List<IQuest>(GetHumanQuests());

        List<IQuest> usedQuests = new List<IQuest>();
        // Humans whose quest is no longer valid lose it. The rest mark their quest as used.
        foreach (AqHuman h in AllTiles.Where(tile => (tile is AqHuman && (tile as AqHuman).Quest != null)))
        {
            if(humansQuests.Contains(h.Quest))
            {
                usedQuests.Add(h.Quest);
            }
            else
            {
                h.Quest = null;
            }
        }

        List<ITileSprite> humansWithNoQuest = AllTiles.Where(tile => (tile is AqHuman && (tile as AqHuman).Quest == null && (tile as AqHuman).canHandleQuest)).ToList();
        // Idle humans able to take a quest are shuffled, so quests land on random ones.
        ListUtils.SwapShuffle(humansWithNoQuest);

        // The shortfall compares all valid quests, held ones included, with idle humans. 5 quests
        // and 2 idle humans give 3 new humans.
        int numNewHumans = humansQuests.Count - humansWithNoQuest.Count;
        if(numNewHumans > 0)
        {
            List<int> emptyCells = new List<int>();
            for(int i = 0; i < DataCore.MAP_SIZE; ++i)
            {
                for (int j = 0; j < DataCore.MAP_SIZE; ++j)
                {
                    if (dataCore.EmptySpaceForHuman(i, j)) emptyCells.Add(j * DataCore.MAP_SIZE + i);
                }
            }

            // With too few free cells, nothing is spawned and no quest is assigned this call.
            if (emptyCells.Count < numNewHumans)
            {
                Log.Trace("No space for humans");
                return;
            }

            int numCells = emptyCells.Count;
            for(int i = 0; i < numNewHumans; ++i)
            {
                // numCells shrinks by one per spawn, narrowing the range of the random index into
                // emptyCells.
                int p = Mathf.FloorToInt(UnityEngine.Random.value * numCells--);
                Vector2 position = new Vector2(emptyCells[p] % DataCore.MAP_SIZE, emptyCells[p] / DataCore.MAP_SIZE);
                AqHuman spawnedHuman = SpawnHumanInternal(position, true);
                AddTile(spawnedHuman);
                humansWithNoQuest.Add(spawnedHuman);
                spawnedHuman.ChangeDirection();
            }
        }

        // Each quest not yet held goes to the next idle human in shuffled order. Spawned humans
        // come last.
        for (int i = 0, index = 0; i < humansQuests.Count; ++i)
        {
            if (!usedQuests.Contains(humansQuests[i]))
            {
                AqHuman human = humansWithNoQuest[index++] as AqHuman;
                human.Quest = humansQuests[i];
                human.ChangeDirection();
            }
        }

        if (!layerIsVisible)
        {
            layerIsVisible = false;
        }
    }

    public void GeneratePeople(bool bForceRegenerateHumans = false)
    {
        if (SceneControl.territoryEditMode) return;

        bool needRegenerateHumans = bForceRegenerateHumans | isNeedRegenerateHumans;

        HideTiles();
        List<int> emptyCells = new List<int>();
        for (int i = 0; i < DataCore.MAP_SIZE; ++i)
        {
            for (int j = 0; j < DataCore.MAP_SIZE; ++j)
            {
                if (dataCore.EmptySpaceForHuman(i, j))
                    emptyCells.Add(j * DataCore.MAP_SIZE + i);
            }
        }

        List<IQuest> humansQuests = new List<IQuest>(GetHumanQuests());

        AqHuman human;

        // probability works out to emptyCells.Count * 0.003 (divided by 10000, times sqrt(100) =
        // 10, times 3). 200 free cells give 0.6, and 334 or more make every roll succeed.
        float probability = (float)emptyCells.Count / 10000.0f * Mathf.Sqrt(100.0f) * 3.0f;

        int numHumans = 0;
        int numCells = emptyCells.Count;
        // When regenerating, up to 50 humans are placed, capped by free cells. Otherwise the count
        // is capped by the current humans as well.
        if(needRegenerateHumans)
        {
            numHumans = Mathf.Min(50, numCells);
        }
        else
        {
            numHumans = Mathf.Min(Mathf.Min(AllTilesCount, 50), numCells);
        }
            

        // foreach casts every tile to AqHuman, so this layer must hold only humans. Held quests
        // that are still valid are taken off the list, and stale ones are dropped.
        foreach (AqHuman h in AllTiles)
        {
            h.Visible = true;
            if (h.Quest!=null)
            {
                if (humansQuests.Contains(h.Quest))
                {
                    humansQuests.Remove(h.Quest);
                }
                else
                {
                    h.Quest = null;
                }
            }
        }

        int numQuests = humansQuests.Count;
        int humansEnd = AllTilesCount - 1;
        // Existing humans are reused from the end of the tile list as humansEnd counts down, and
        // are moved only when regenerating; the random roll applies only then. Once reused humans
        // run out, new ones are spawned, limited to HumanFlag types while quests remain.
        for (int i = 0; i < numHumans; ++i)
        {
            if (!needRegenerateHumans || UnityEngine.Random.value <= probability)
            {
                int p = Mathf.FloorToInt(UnityEngine.Random.value * numCells);
                Vector2 position = new Vector2(emptyCells[p] % DataCore.MAP_SIZE, emptyCells[p] / DataCore.MAP_SIZE);
                numCells--;
                if (humansEnd >= 0)
                {
                    human = (AqHuman)GetTileAt(humansEnd);
                    if (needRegenerateHumans) human.Position = position;
                    if (human.Quest == null && numQuests > 0 && human.canHandleQuest)
                    {
                        human.Quest = humansQuests[--numQuests];
                    }
                    else
                    {
                        human.Quest = human.Quest;
                    }
                    humansEnd--;
                }
                else
                {
                    if (numQuests > 0)
                    {
                        human = SpawnHumanInternal(position, true);
                        human.Quest = humansQuests[--numQuests];
                    }
                    else
                    {
                        human = SpawnHumanInternal(position);
                    }
                    AddTile(human);
                    human.ChangeDirection();
                }
            }
        }

        // Leftover quests follow. The next reused human takes one only if it is questless and of a
        // HumanFlag type, and it moves to a random free cell. Otherwise a new human-only spawn is
        // added. The loop ends when quests run out.
        isNeedRegenerateHumans = false;

        // Rest should be humans only - spawn all mini base quests and cancelable funds
        while (numQuests > 0 && emptyCells.Count > 0)
        {
            int p = Mathf.FloorToInt(UnityEngine.Random.value * emptyCells.Count);
            Vector2 position = new Vector2(emptyCells[p] % DataCore.MAP_SIZE, emptyCells[p] / DataCore.MAP_SIZE);
            human = null;
            if (humansEnd >= 0)
            {
                human = (AqHuman)GetTileAt(humansEnd);
                humansEnd--;
            }

            if (human!= null)
            {
                if (human.Quest == null && (human.SharedData.AqHumanType & AqHumanTypeEnum.HumanFlag) == AqHumanTypeEnum.HumanFlag)
                {
                    human.Position = position;
                }
                else
                {
                    human = null;
                }
            }

            if (human == null)
            {
                human = SpawnHumanInternal(position, true);
                AddTile(human);
            }

            human.Quest = humansQuests[--numQuests];
            human.ChangeDirection();
        }

        Log.Trace("HUMANS : " + TilesCount);

        if (!layerIsVisible)
        {
            layerIsVisible = false;
        }
    }

    /// <summary>
    /// Spawns a human unlocked at the current game level. humansOnly also requires the HumanFlag
    /// bit in its type. The result is placed at position.
    /// </summary>
    AqHuman SpawnHumanInternal(Vector2 position, bool humansOnly = false)
    {
        AqHuman human = null;
        if (humansOnly)
        {
            human = AqHumansManager.Instance.SpawnAnyHuman(
                    e => dataCore.level >= e.SharedData.AvailableFromGameLevel
                    && (e.SharedData.AqHumanType & AqHumanTypeEnum.HumanFlag) == AqHumanTypeEnum.HumanFlag
                );
        } else
        {
            human = AqHumansManager.Instance.SpawnAnyHuman(
                    e => dataCore.level >= e.SharedData.AvailableFromGameLevel
                );
        }

        human.Position = position;
        return human;
    }
    
}
