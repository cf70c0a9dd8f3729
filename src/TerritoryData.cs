/*
 * Describes one area of land: its cells, unlock level, coin and ruby price and purchase flag, with
 * static lookups into DataCore.Instance.territories. Screen or map positions become an area id
 * through the ground layer's SelectedArea, and the id becomes data. Neighbours are found by
 * probing positions around each cell through the ground layer and are cached per object.
 * GetNeighborsToPurchasedTerritories combines them with the areas near the start spot to decide
 * what can be unlocked next. Save and Load persist only the purchase flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Область земли.
/// </summary>
public class TerritoryData {
    /// ID области.
    public int id;

    /// Уровень, необходимый для открытия области.
    public int level;

    // цена открытия области
    public int costCoins;
    public int costRubies;
    
    /// Область уже куплена?
    public bool purchased;

    /// Ячейки, из которых состоит область.
    public List<Vector2> lands = new List<Vector2>();

    public TerritoryData() {
    }

    public static TerritoryData GetTerritoryFromScreen(Vector2 pos) {
        Vector2 gameMapPos = AqGameMap.WorldToGameMap(pos);
        return GetTerritory(gameMapPos);
    }

    public static TerritoryData GetTerritory(Vector2 pos) {
        int territoryId = Render.Getlayer_Ground().SelectedArea(pos);
        return GetTerritory(territoryId);
    }

    public static TerritoryData GetTerritory(int territoryId) {
        TerritoryData data;
        // Returns null for any id not in the dictionary.
        return DataCore.Instance.territories.TryGetValue(territoryId, out data) ? data : null;
    }

    /// <summary>
    /// Возвращает все территории по ID.
    /// </summary>
    public static IEnumerable<TerritoryData> GetTerritory(IEnumerable<int> ids) {
        // Lazy query: lookups run on each enumeration and unknown ids are dropped.
        return from id in ids
               select GetTerritory(id) into d
               where d != null
               select d;
    }

    public static IEnumerable<TerritoryData> GetPurchasedTerritories() {
        // Lazy iterator; the dictionary is read only while the result is enumerated.
        foreach (TerritoryData territory in DataCore.Instance.territories.Values) {
            if (territory.purchased) {
                yield return territory;
            }
        }
    }

    public static List<TerritoryData> GetNeighborsToPurchasedTerritories() {
        List<TerritoryData> resultTerritories = new List<TerritoryData>();
        // Purchased areas are copied into a list before their neighbours are looked up.
        List<TerritoryData> purchasedTerritories = new List<TerritoryData>(GetPurchasedTerritories());

        foreach (TerritoryData t in purchasedTerritories) {
            foreach (TerritoryData neighbor in t.GetNeighbors()) {
                // Purchased neighbours are skipped; List.Contains compares by reference, keeping
                // each area once in first-found order.
                if (neighbor.purchased) {
                    continue;
                }

                if (!resultTerritories.Contains(neighbor)) {
                    resultTerritories.Add(neighbor);
                }
            }
        }

        // добавляем некупленные территории рядом с начальной точкой
        foreach (TerritoryData territory in GetTerritory(DataCore.Instance.territoriesNearInitialSpot)) {
            if (territory.purchased) {
                continue;
            }

            if (!resultTerritories.Contains(territory)) {
                resultTerritories.Add(territory);
            }
        }


        return resultTerritories;
    }

    /// <summary>
    /// Перемещает камеру к территории и показывает над ней стрелку.
    /// </summary>
    public static void ShowArrowTerritory(int id) {
        if (!DataCore.Instance.territories.ContainsKey(id)) {
            ALNOMEX.Log.Error("Error Not Found Territory Name : " + id);
            return;
        }

        TerritoryData t = DataCore.Instance.territories[id];
        TileLayer layer = Render.Getlayer_Ground();
        // The camera target is the area centre in world space shifted by the ground layer's local
        // x and y; the arrow uses the ground-layer world position raised by 0.2 on y.
        Vector2 offset = new Vector2(layer.transform.localPosition.x, layer.transform.localPosition.y);
        SceneControl.Instance.MoveCamToPosition((Vector2)AqGameMap.GameMapToWorld(t.centerPos()) + offset, 0);

        Vector3 position = AqGameMap.GameMapToWorld(DataCore.Layer.GROUND, t.centerPos());
        Render.MakeArrowAt(Render.ArrowType.top, position + (new Vector3(0, 0.2f)), null);
    }

    /// <summary>
    /// Проверяет принадлежит ли ячейка с указанными координатами данной территории.
    /// </summary>
    public bool isConsist(int x, int y) {
        for (int i = 0, l = this.lands.Count; i < l; i++) {
            Vector2 land = lands[i];
            // Stored coordinates are truncated to int, so a cell stored as (3.7, 2) matches (3,
            // 2).
            if ((int)land.x == x && (int)land.y == y) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Проверяет принадлежит ли ячейка данной территории.
    /// </summary>
    public bool isConsist(Vector2 land) {
        for (int i = 0, l = this.lands.Count; i < l; i++) {
            // Uses Unity's Vector2 equality, which treats very close values as equal.
            if (lands[i] == land) {
                return true;
            }
        }

        return false;
    }

    public bool isConsistRect(Rect rect) {
        for (int i = 0, l = this.lands.Count; i < l; i++) {
            Vector2 land = this.lands[i];
            // Returns true as soon as any single cell lies inside the rectangle.
            if (rect.Contains(land)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Центр территории.
    /// </summary>
    public Vector2 centerPos() {
        // Mean of the cell coordinates: cells (0,0), (2,0) and (1,3) sum to (3,3) and give (1,1);
        // with no cells the float division yields NaN components.
        Vector2 sum = Vector2.zero;
        for (int i = 0, l = lands.Count; i < l; i++) {
            Vector2 land = lands[i];
            sum += land;
        }

        sum /= this.lands.Count;
        return sum;
    }

    public bool CanBuy() {
        // Negative ids are never buyable.
        if (id < 0)
            return false;
        DataCore Data = DataCore.Instance;
        // All four conditions must hold, so both the coin and the ruby price must be covered at
        // once.
        return !purchased &&
               Data.level >= level &&
               Data.coins >= costCoins &&
               Data.rubies >= costRubies;
    }

    public bool AllowUnlockNow() {
        // Rebuilds the full candidate list on every call.
        foreach (TerritoryData t in GetNeighborsToPurchasedTerritories()) {
            if (t == this) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Neighbour cache, filled on the first GetNeighbors call.
    /// </summary>
    private List<TerritoryData> mNeighbors;
    private static bool IsValidMapPos(Vector2 p) {
        // Accepts positions in the range 0 to MAP_WIDTH or MAP_HEIGHT, upper bound excluded.
        return p.x >= 0
            && p.y >= 0
            && p.x < AqGameMap.MAP_WIDTH
            && p.y < AqGameMap.MAP_HEIGHT;
    }

    public List<TerritoryData> GetNeighbors() {
        // Computed once and never recomputed, so later changes to lands or the ground layer are
        // not reflected; a copy is returned so callers cannot alter the cache.
        mNeighbors = this.mNeighbors ?? CalcNeighbours();
        return new List<TerritoryData>(mNeighbors);
    }

    private List<TerritoryData> CalcNeighbours() {
        List<TerritoryData> list = new List<TerritoryData>();
        foreach (Vector2 land in lands) {
            foreach (Vector2 localNeighbourPos in Extension.GetNeighbors4(land, 1f, 1f)) {
                // Positions off the map or inside this area are skipped, so only positions across
                // a border are looked up.
                if (!IsValidMapPos(localNeighbourPos) || isConsist(localNeighbourPos)) {
                    continue;
                }

                int neighbourId = Render.Getlayer_Ground().SelectedArea(localNeighbourPos);
                // A negative id from SelectedArea is skipped.
                if (neighbourId < 0) {
                    continue;
                }

                TerritoryData nt;
                // Purchased neighbours are included here; callers filter them.
                if (DataCore.Instance.territories.TryGetValue(neighbourId, out nt) && !list.Contains(nt)) {
                    list.Add(nt);
                }
            }
        }

        return list;
    }

    private bool IsPurchasedLand(Vector2 land) {
        // A cell of this area follows this area's flag; otherwise every area holding the cell is
        // checked, any purchased one with a non-negative id gives true, and a cell in no area
        // counts as purchased.
        if (lands.Contains(land)) {
            return purchased;
        }

        DataCore Data = DataCore.Instance;
        bool exist = false;
        foreach (KeyValuePair<int, TerritoryData> kv in Data.territories) {
            if (kv.Value.isConsist(land)) {
                exist = true;
                if (kv.Value.id >= 0 && kv.Value.purchased) {
                    return true;
                }
            }
        }

        return !exist;
    }

    public bool Save(BinaryWriter writer) {
        // Writes a single bool; Load must read exactly this in the same position of the stream.
        writer.Write(purchased);
        return true;
    }

    /// <summary>
    /// Загружает состояние сохранения.
    /// </summary>
    public bool Load(BinaryReader Reader) {
        // Only the purchase flag is restored; every other field keeps its current value.
        purchased = Reader.ReadBoolean();
        return true;
    }
}
