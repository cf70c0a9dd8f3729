/*
 * Shared static helpers for a city-building map of 100 by 100 cells: rent from happiness,
 * placement tests against the DataCore map, tk2d sprite and label sizing, road path searches, free
 * and best placement searches, time and timestamp formatting, text measuring and wrapping, and
 * finding buildings to point the camera at. The two path methods build the same grid through
 * fillRoadArray, where 0 is free, -1 is a target, -2 is blocked and -3 is unpurchased land, then
 * run a numbered wave outward from the tile's border. RoadPath hands over to FindPathWithBuildings
 * when no ground road is reached. The wrapping methods measure words with TextSizeX, which
 * reformats numbers through FormateNumberString, and shorten oversized words with
 * cropStringFromEndTo. Most methods read DataCore.Instance, Render, SceneControl.Instance or
 * Camera.main, so they can only run once those exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ALNOMEX;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

public static class Utilities
{
    /// <summary>
    /// Flags that can be combined; timeFromInt reduces a combined mask to one format, testing Days
    /// first, then Days_Hours, then HH_MM_SS.
    /// </summary>
    [Flags]
    public enum TimeFormat
    {
        MM_SS = 1, HH_MM_SS = 2, Days = 4, Days_Hours = 8
    } ;

    /// <summary>
    /// setText divides label.wordWrapWidth by this to get a character limit for the fallback label;
    /// a wrap width of 400 gives floor(400 / 36.36) = 11 characters.
    /// </summary>
    const float SYMBOL_WIDTH = 36.363636f;

    public static string GetSmileSpriteName(float happiness)
    {
        // Index 0..3 becomes a name suffix of 1..4; happiness 0.5 gives index 2 and so "joy3".
        return "joy" + (GetHappinessIndex(happiness) + 1);
    }

    public static int GetHappinessIndex(float happiness)
    {
        // The bands are: at most 0 gives 0, above 0 and below 0.2 gives 1, from 0.2 up to below 1
        // gives 2, and 1 or more gives 3.
        if (happiness <= 0)
        {
            return 0;
        }
        if (happiness < 0.2f)
        {
            return 1;
        }
        if (happiness < 1)
        {
            return 2;
        }
        return 3;
    }

    public static int GetRentForHappiness(float happinesSample, ITileBuilding tileBuilding, int levelOverride = -1)
    {
        // -1 means "use the building's current level"; any other value goes to
        // BuildRentCoinsProfit unchanged, even one beyond the level table.
        var level = levelOverride == -1 ? tileBuilding.Level : levelOverride;
        var multiplier = 1f;
        // The zero test must come before the 0.2 test, or zero happiness would get half rent.
        // Between 0.2 and 1 the multiplier stays 1. Exactly 0.2 still gets 0.5 here, although
        // GetHappinessIndex already puts 0.2 in band 2.
        if (happinesSample <= 0f)
        {
            // At zero happiness the rent is either a quarter or nothing, depending on the A/B
            // parameter read from the user profile.
            multiplier = UserProfile.GetABParameter("HAPPY_ZERO_PROFIT") == 1 ? 0.25f : 0f;
        }
        else if (happinesSample >= 1f)
        {
            multiplier = 1.3f;
        }
        else if (happinesSample <= 0.2f)
        {
            multiplier = 0.5f;
        }

        // Only the concrete TileBuilding type carries gem effects; other ITileBuilding
        // implementations keep the plain multiplier.
        if (tileBuilding is TileBuilding)
        {
            multiplier *= ((TileBuilding) tileBuilding).GetGemEffectValue(GemsData.PropertyType.IncreaseRent);
        }

        // The result is rounded up, so any positive fraction pays at least 1. A base of 10 gives
        // 13 at happiness 1, 5 at 0.1 and 0 when the multiplier is 0. A gem value of 1.2 at
        // happiness 0.5 gives ceil(12) = 12.
        return Mathf.CeilToInt(BuildRentCoinsProfit(level, tileBuilding)*multiplier);
    }

    public static int BuildRentCoinsProfit(int levelToCheck, ITileBuilding tileBuilding)
    {
        // The level is used directly as an index into the per-level production list. An empty list
        // pays 0.
        if (tileBuilding.BuildData.EarnSilverProduction.Count == 0)
        {
            return 0;
        }
        else if (tileBuilding.BuildData.EarnSilverProduction.Count <= levelToCheck)
        {
            // A level past the end of the list falls back to the first entry, not the last. With
            // [5, 8, 12], level 3 gives 5.
            return tileBuilding.BuildData.EarnSilverProduction[0];
        }
        else
        {
            return tileBuilding.BuildData.EarnSilverProduction[levelToCheck];
        }
    }

    /// <summary>
    /// Building groups that a new tile may be placed over; the placement predicates accept a map
    /// cell only if its id maps to one of these groups.
    /// </summary>
    static readonly List<MapInfo.EBuildingGroup> allowedBuildOnto = new List<MapInfo.EBuildingGroup>
    {
        MapInfo.EBuildingGroup.EBG_Empty,
        MapInfo.EBuildingGroup.EBG_Flowers,
        MapInfo.EBuildingGroup.EBG_Roads
    };

    public static bool AllowPutTile(ITileSprite tile)
    {
        DataCore dataCore = DataCore.Instance;
        // Position and size are rounded to whole cells. TestMapRect then calls the predicate with
        // the id found in each covered cell. Unlike the RectInt overload, roads always count as
        // allowed here.
        return
            dataCore.TestMapRect(Mathf.RoundToInt(tile.Position.x), Mathf.RoundToInt(tile.Position.y), Mathf.RoundToInt(tile.Size.x),
                Mathf.RoundToInt(tile.Size.y),
                (id) =>
                {
                    MapInfo.EBuildingGroup bg = dataCore.mapInfo.BuildingTypeGroupById(id);
                    if (allowedBuildOnto.Contains(bg))
                    {
                        return true;
                    }
                    return false;
                });
    }

    public static bool AllowPutTileWithReason(ITileSprite tile, out string reason)
    {
        DataCore dataCore = DataCore.Instance;
        // DataCore does the test and fills reason. It also receives the tile itself, so it can
        // take the tile into account in that check.
        return
            dataCore.TestMapRectWithReason(Mathf.RoundToInt(tile.Position.x), Mathf.RoundToInt(tile.Position.y), Mathf.RoundToInt(tile.Size.x),
                Mathf.RoundToInt(tile.Size.y),out reason, tile);
    }

    public static bool AllowPutTile(RectInt rect, bool AllowBuildOnRoads = true)
    {
        DataCore dataCore = DataCore.Instance;
        return
            dataCore.TestMapRect(rect.Left, rect.Top, rect.Width, rect.Height,
                (id) =>
                {
                    MapInfo.EBuildingGroup bg = dataCore.mapInfo.BuildingTypeGroupById(id);
                    // With AllowBuildOnRoads false, road cells are rejected even though the road
                    // group is in allowedBuildOnto.
                    return allowedBuildOnto.Contains(bg) && (AllowBuildOnRoads || bg != MapInfo.EBuildingGroup.EBG_Roads);
                });
    }

    public static void ClearSpaceFor(ITileSprite tile)
    {
        // Rounds the same way as AllowPutTile, so it clears exactly the cells that the check
        // tested.
        DataCore.Instance.ClearMapRect(Mathf.RoundToInt(tile.Position.x), Mathf.RoundToInt(tile.Position.y)
            , Mathf.RoundToInt(tile.Size.x), Mathf.RoundToInt(tile.Size.y));
    }

    public static void FixSpriteScaleBasedOnBack(tk2dBaseSprite sprite, tk2dBaseSprite backSprite, float maxPercentX = 1f, float maxPercentY = 1f)
    {
        // The maximum size is the back sprite's rendered bounds scaled by the given fractions, for
        // example 0.8 to leave a 20% margin.
        FixSpriteScaleByValue(sprite, backSprite.GetComponent<Renderer>().bounds.size.x * maxPercentX, backSprite.GetComponent<Renderer>().bounds.size.y * maxPercentY);
    }

    public static void FixSpriteScaleByValue(tk2dBaseSprite sprite, float maxSizeX, float maxSizeY)
    {
        // Scale is reset first so that the bounds are measured unscaled. If reading the bounds
        // throws, the sprite is left at scale one.
        sprite.scale = Vector3.one;
        Bounds bounds;
        try
        {
            bounds = sprite.GetUntrimmedBounds();
        }
        catch
        {
            return;
        }

        // Capped at 1, so this only shrinks and keeps the aspect ratio. Bounds of 200x100 with a
        // limit of 100x100 give min(1, min(0.5, 1)) = 0.5.
        var scale = Mathf.Min(1f, Mathf.Min(maxSizeX/bounds.size.x, maxSizeY/bounds.size.y));
        sprite.scale = new Vector3(scale, scale, 1f);
    }

    public static void FitSpriteScaleToBack(tk2dBaseSprite sprite, tk2dBaseSprite back, float xFactor, float yFactor)
    {
        // Reads the renderer bounds as they stand, at the sprite's current scale, and assigns the
        // smaller ratio as the new absolute scale. Unlike FixSpriteScaleByValue, this can also
        // enlarge.
        Bounds spriteBounds = sprite.GetComponent<Renderer>().bounds;
        Bounds backBounds = back.GetComponent<Renderer>().bounds;
        var scale = Mathf.Min(backBounds.size.x*xFactor/spriteBounds.size.x, backBounds.size.y*yFactor/spriteBounds.size.y);
        sprite.scale = new Vector3(scale, scale, 1f);
    }

    public static Bounds AlignSpriteWithLabelOnPosition(tk2dBaseSprite sprite, tk2dTextMesh label, bool spriteOnLeft, Vector3 position)
    {
        Bounds spriteBounds = sprite.GetComponent<Renderer>().bounds;
        Bounds labelBounds = label.GetComponent<Renderer>().bounds;
        // The group width is sprite width plus a gap plus label width. The gap is a tenth of the
        // font's widest glyph at the label's x scale; a largest width of 50 at scale 1 gives a gap
        // of 5.
        var width = spriteBounds.size.x + label.font.largestWidth*label.scale.x*0.1f + labelBounds.size.x;
        if (spriteOnLeft)
        {
            // The group is centred on position. The left item's centre is half its own width in
            // from the left edge, and the right item's centre is half its width in from the right
            // edge.
            sprite.transform.position = new Vector3(position.x - width/2 + spriteBounds.size.x/2, position.y, position.z);
            label.transform.position = new Vector3(position.x + width/2 - labelBounds.size.x/2, position.y, position.z);
        }
        else
        {
            label.transform.position = new Vector3(position.x - width/2 + labelBounds.size.x/2, position.y, position.z);
            sprite.transform.position = new Vector3(position.x + width/2 - spriteBounds.size.x/2, position.y, position.z);
        }
        // The returned box joins the two bounds read at the start, before either object was moved.
        spriteBounds.Encapsulate(labelBounds);
        return spriteBounds;
    }

    /// <summary>
    /// Fills a 100x100 grid, indexed [y][x]. Covered cells of the buildings layer become -2. On the
    /// ground layer, road cells become -1 and other tiles become -2. Cells of territories not yet
    /// purchased become -3. Later passes overwrite earlier ones, so unpurchased land wins over
    /// roads. Flowers and garbage are skipped and keep their earlier value. The caller must pass a
    /// grid whose rows are already allocated.
    /// </summary>
    private static void fillRoadArray(ref int[][] arr)
    {
        // Clears the whole grid first, so results do not depend on what the caller left in it.
        for (int i = 0; i < 100; i++)
            for (int j = 0; j < 100; j++)
                arr[i][j] = 0;

        TileLayer layer = Render.Getlayer_Buildings();

        int xStart, xEnd, yStart, yEnd;
        foreach (ITileSprite tile in layer.AllTiles)
        {
            if (tile.IsFlower || tile.IsGarbage)
                continue;

            xStart = Mathf.RoundToInt(tile.Position.x);
            yStart = Mathf.RoundToInt(tile.Position.y);
            xEnd = Mathf.RoundToInt(tile.Size.x) + xStart;
            yEnd = Mathf.RoundToInt(tile.Size.y) + yStart;
            for (int j = yStart; j < yEnd; j++)
                for (int k = xStart; k < xEnd; k++)
                {
                    // Clips tiles that reach past the map edge instead of indexing outside the
                    // grid.
                    if (j >= 0 && j < 100 && k >= 0 && k < 100)
                        arr[j][k] = -2; //тайл
                }
        }

        layer = Render.Getlayer_Ground();
        foreach (ITileSprite sprite in layer.AllTiles)
        {
            // Ground tiles are one cell each, placed by truncating with (int), whereas building
            // footprints above are rounded.
            if ((int) sprite.Position.y >= 0 && (int) sprite.Position.y < 100 && (int) sprite.Position.x >= 0 && (int) sprite.Position.x < 100)
            {
                if (sprite.BuildData.Id == DataCore.Instance.roadId)
                    arr[(int) sprite.Position.y][(int) sprite.Position.x] = -1; // дорога
                else
                {
                    if (sprite.IsFlower || sprite.IsGarbage)
                        continue;

                    arr[(int) sprite.Position.y][(int) sprite.Position.x] = -2; // тайл
                }
            }
        }

        // -3 is neither -1 nor 0, so the wave in the path methods treats unpurchased land as a
        // wall.
        foreach (var territoryData in DataCore.Instance.territories)
        {
            TerritoryData terrdata = territoryData.Value;
            if (terrdata.purchased)
                continue;

            foreach (var terrpos in terrdata.lands)
            {
                if ((int) terrpos.y >= 0 && (int) terrpos.y < 100 && (int) terrpos.x >= 0 && (int) terrpos.x < 100)
                    arr[(int) terrpos.y][(int) terrpos.x] = -3; // пустой участок
            }
        }
    }

    /// <summary>
    /// Numbered wave search from the tile's border to the nearest ground road. Border cells get 1.
    /// Each pass gives free or road neighbours of cells numbered V the value V+1, and this
    /// continues until a road is reached or 50 passes have run. The path is then traced back from
    /// that road down to the border. An empty list comes back both when the border already touches
    /// a road and when the fallback finds nothing.
    /// </summary>
    public static ArrayList RoadPath(ITileSprite tileSprite)
    {
        ArrayList path = new ArrayList();
        int x = 100, y = 100; //размер матрицы

        var arr = new int[y][];
        for (int i = 0; i < y; i++)
        {
            arr[i] = new int[x];
            for (int j = 0; j < x; j++)
                arr[i][j] = 0;
        }

        // fillRoadArray clears and refills the freshly allocated grid.
        fillRoadArray(ref arr);

        TileLayer layer;

        //заполнение начальной позиции дорогами

        int xStart = Mathf.RoundToInt(tileSprite.Position.x);
        int yStart = Mathf.RoundToInt(tileSprite.Position.y);
        int xEnd = Mathf.RoundToInt(tileSprite.Size.x) + xStart;
        int yEnd = Mathf.RoundToInt(tileSprite.Size.y) + yStart;
        // Only the four sides are seeded, not the diagonal corner cells. A side cell that is
        // blocked or unpurchased keeps its negative value and is not seeded.
        int V = 1;
        for (int j = xStart; j < xEnd; j++)
        {
            // A tile on the top row has no row above it; this guard keeps the index from going to
            // -1.
            if (yStart > 0)
            {
                // A road directly next to the tile ends the search with no path cells.
                if (arr[yStart - 1][j] == -1)
                    return path;
                if (arr[yStart - 1][j] == 0)
                    arr[yStart - 1][j] = V;
            }
            if (yEnd < y)
            {
                if (arr[yEnd][j] == -1)
                    return path;
                if (arr[yEnd][j] == 0)
                    arr[yEnd][j] = V;
            }
        }
        for (int j = yStart; j < yEnd; j++)
        {
            if (xStart > 0)
            {
                if (arr[j][xStart - 1] == -1)
                    return path;
                if (arr[j][xStart - 1] == 0)
                    arr[j][xStart - 1] = V;
            }
            if (xEnd < x)
            {
                if (arr[j][xEnd] == -1)
                    return path;
                if (arr[j][xEnd] == 0)
                    arr[j][xEnd] = V;
            }
        }

        // заполнение матрицы дорог
        int Max = 50;
        bool roadFound = false;
        // A pass only looks at cells equal to V. The test "> -2 and < 1" admits only 0 (free) and
        // -1 (road), so numbered, blocked and unpurchased cells are never overwritten. A reached
        // road is overwritten with V+1 and the pass still completes. The V++ then makes V equal
        // the road's number. For example, border cell 1, then a free cell 2, then the road gets 3;
        // roadFound is set while V=2, V becomes 3 and the loop stops.
        for (; V < Max && !roadFound; V++)

            for (int j = 0; j < y; j++)
                for (int k = 0; k < x; k++)
                {
                    if (arr[j][k] == V)
                    {
                        if (j > 0)
                        {
                            if (arr[j - 1][k] > -2 && arr[j - 1][k] < 1)
                            {
                                if (arr[j - 1][k] < 0)
                                {
                                    roadFound = true;
                                }
                                arr[j - 1][k] = V + 1;
                            }
                        }
                        if (j < y - 1)
                        {
                            if (arr[j + 1][k] > -2 && arr[j + 1][k] < 1)
                            {
                                if (arr[j + 1][k] < 0)
                                {
                                    roadFound = true;
                                }
                                arr[j + 1][k] = V + 1;
                            }
                        }
                        if (k > 0)
                        {
                            if (arr[j][k - 1] > -2 && arr[j][k - 1] < 1)
                            {
                                if (arr[j][k - 1] < 0)
                                {
                                    roadFound = true;
                                }
                                arr[j][k - 1] = V + 1;
                            }
                        }
                        if (k < x - 1)
                        {
                            if (arr[j][k + 1] > -2 && arr[j][k + 1] < 1)
                            {
                                if (arr[j][k + 1] < 0)
                                {
                                    roadFound = true;
                                }
                                arr[j][k + 1] = V + 1;
                            }
                        }
                    }
                }

        // The road cell has lost its -1 and now holds V, so the matching ground road tile is found
        // by comparing its cell to V.
        if (roadFound)
        {
            layer = Render.Getlayer_Ground();
            foreach (ITileSprite tile in layer.AllTiles)
            {
                int coordY = Mathf.RoundToInt(tile.Position.y);
                int coordX = Mathf.RoundToInt(tile.Position.x);
                if (tile.BuildData.Id == DataCore.Instance.roadId && arr[coordY][coordX] == V)
                {
                    // Walks back through decreasing numbers, preferring up, down, left and right
                    // in that order. The road cell itself is not added. With V=3, the path is the
                    // cell numbered 2 and then the border cell numbered 1, ordered from the road
                    // towards the building.
                    while (V > 1)
                    {
                        V--;
                        if (coordY > 0 && arr[coordY - 1][coordX] == V)
                        {
                            coordY--;
                        }
                        else if (coordY < y - 1 && arr[coordY + 1][coordX] == V)
                        {
                            coordY++;
                        }
                        else if (coordX > 0 && arr[coordY][coordX - 1] == V)
                        {
                            coordX--;
                        }
                        else if (coordX < x - 1 && arr[coordY][coordX + 1] == V)
                        {
                            coordX++;
                        }
                        path.Add(new Vector2(coordX, coordY));
                    }
                    return path;
                }
            }
        }

        return FindPathWithBuildings(tileSprite);
    }

    /// <summary>
    /// Same wave as RoadPath over a grid where buildings also count. Business, residence and
    /// production footprints and road-id tiles are targets (-1), flowers and garbage are free, and
    /// other buildings block. Here the path starts at the frontier cell next to the reached target,
    /// not on the target. The result is empty when the border already touches a target or nothing
    /// is reached within 50 passes.
    /// </summary>
    public static ArrayList FindPathWithBuildings(ITileSprite tileSprite)
    {
        ArrayList path = new ArrayList();

        int x = 100, y = 100; //размер матрицы

        var arr = new int[y][];

        for (int i = 0; i < y; i++)
        {
            arr[i] = new int[x];
        }

        fillRoadArray(ref arr);

        int xEnd, yEnd, xStart, yStart;

        // This overlay overwrites fillRoadArray's marks, including -3 on unpurchased land, for
        // every cell a building covers. The loops here have no grid bounds checks.
        foreach (ITileSprite tile in Render.Getlayer_Buildings().AllTiles)
        {
            int yCoord = Mathf.RoundToInt(tile.Position.y);
            while (yCoord < Mathf.RoundToInt(tile.Position.y) + Mathf.RoundToInt(tile.Size.y))
            {
                int xCoord = Mathf.RoundToInt(tile.Position.x);
                while (xCoord < Mathf.RoundToInt(tile.Position.x) + Mathf.RoundToInt(tile.Size.x))
                {
                    if (tile.BuildType == BuildingTypeEnum.BUSINESS || tile.BuildType == BuildingTypeEnum.RESIDENCE ||
                        tile.BuildType == BuildingTypeEnum.PRODUCTION || tile.BuildData.Id == DataCore.Instance.roadId)
                    {
                        arr[yCoord][xCoord] = -1;
                    }
                    else if (tile.IsFlower || tile.IsGarbage)
                    {
                        arr[yCoord][xCoord] = 0;
                    }
                    else
                    {
                        arr[yCoord][xCoord] = -2;
                    }

                    // The tile's own footprint is set to -2 last. Otherwise a business, residence
                    // or production tile would be reached through its own cells as soon as the
                    // wave started.
                    if (tile == tileSprite)
                        arr[yCoord][xCoord] = -2;

                    xCoord++;
                }
                yCoord++;
            }
        }

        //заполнение начальной позиции дорогами

        xStart = Mathf.RoundToInt(tileSprite.Position.x);
        yStart = Mathf.RoundToInt(tileSprite.Position.y);
        xEnd = Mathf.RoundToInt(tileSprite.Size.x) + xStart;
        yEnd = Mathf.RoundToInt(tileSprite.Size.y) + yStart;
        int V = 1; //start number
        for (int j = xStart; j < xEnd; j++)
        {
            if (yStart > 0)
            {
                if (arr[yStart - 1][j] == -1)
                    return path;
                if (arr[yStart - 1][j] == 0)
                    arr[yStart - 1][j] = V;
            }
            if (yEnd < y) // выход за границы
            {
                if (arr[yEnd][j] == -1)
                    return path;
                if (arr[yEnd][j] == 0)
                    arr[yEnd][j] = V;
            }
        }
        for (int j = yStart; j < yEnd; j++)
        {
            if (xStart > 0)
            {
                if (arr[j][xStart - 1] == -1)
                    return path;
                if (arr[j][xStart - 1] == 0)
                    arr[j][xStart - 1] = V;
            }
            if (xEnd < x) // выход за границы
            {
                if (arr[j][xEnd] == -1)
                    return path;
                if (arr[j][xEnd] == 0)
                    arr[j][xEnd] = V;
            }
        }

        // заполнение матрицы дорог
        int Max = 50;
        bool roadFound = false;
        // R, C is the numbered cell that found a target beside it; the backtrack starts from here.
        int R = 0, C = 0; // R, C координаты найденной дороги
        for (; V < Max && !roadFound; V++)

            for (int j = 0; j < y; j++)
                for (int k = 0; k < x; k++)
                {
                    if (arr[j][k] == V)
                    {
                        if (j > 0)
                        {
                            if (arr[j - 1][k] > -2 && arr[j - 1][k] < 1)
                            {
                                if (arr[j - 1][k] < 0)
                                {
                                    R = j;
                                    C = k;
                                    roadFound = true;
                                }
                                arr[j - 1][k] = V + 1;
                            }
                        }
                        if (j < y - 1)
                        {
                            if (arr[j + 1][k] > -2 && arr[j + 1][k] < 1)
                            {
                                if (arr[j + 1][k] < 0)
                                {
                                    R = j;
                                    C = k;
                                    roadFound = true;
                                }
                                arr[j + 1][k] = V + 1;
                            }
                        }
                        if (k > 0)
                        {
                            if (arr[j][k - 1] > -2 && arr[j][k - 1] < 1)
                            {
                                if (arr[j][k - 1] < 0)
                                {
                                    R = j;
                                    C = k;
                                    roadFound = true;
                                }
                                arr[j][k - 1] = V + 1;
                            }
                        }
                        if (k < x - 1)
                        {
                            if (arr[j][k + 1] > -2 && arr[j][k + 1] < 1)
                            {
                                if (arr[j][k + 1] < 0)
                                {
                                    R = j;
                                    C = k;
                                    roadFound = true; //road nearby
                                }
                                arr[j][k + 1] = V + 1;
                            }
                        }
                    }
                }

        // V has been incremented once more after the finishing pass, so it is stepped back to
        // R, C's value and R, C is added first. Each later step moves to a neighbour that carries
        // the previous number.
        if (roadFound)
        {
            int coordY = R, coordX = C; //координаты дороги
            V--;
            path.Add(new Vector2(coordX, coordY));
            // Continuing the example with the target reached from cell 2: V goes back to 2, R, C
            // is added, then V=1 moves to the neighbouring border cell. The result is [cell 2,
            // border cell].
            while (V > 1)
            {
                V--;
                if (coordY > 0 && arr[coordY - 1][coordX] == V)
                {
                    coordY--;
                }
                else if (coordY < y - 1 && arr[coordY + 1][coordX] == V)
                {
                    coordY++;
                }
                else if (coordX > 0 && arr[coordY][coordX - 1] == V)
                {
                    coordX--;
                }
                else if (coordX < x - 1 && arr[coordY][coordX + 1] == V)
                {
                    coordX++;
                }
                path.Add(new Vector2(coordX, coordY));
            }
            return path;
        }


        // No target was reached within 50 passes, so the list is empty.
        return path;
    }

    /// <summary>
    /// (-1, -1) is returned by FindFreePos and FindBestPosForBusines when nothing fits.
    /// </summary>
    public static readonly Vector2 InvalidFreePos = -Vector2.one;

    /// <summary>
    /// Searches square rings of growing radius around the cell under the main camera. Each ring
    /// checks its top and bottom rows and its left and right columns. It returns the first spot
    /// whose whole rectangle is empty. Otherwise it keeps the first spot that AllowPutTile accepts,
    /// which may cover flowers or, if allowed, roads, and returns that, or InvalidFreePos if there
    /// is none.
    /// </summary>
    public static Vector2 FindFreePos(Vector2 size, bool allowBuildOnRoads = false)
    {
        DataCore dataCore = DataCore.Instance;

        Vector2 camPos = AqGameMap.WorldToGameMap(Camera.main.transform.position); //стартовая позиция - по камере
        int cameraPosx = Mathf.FloorToInt(camPos.x);
        int cameraPosy = Mathf.FloorToInt(camPos.y);
        int x = Mathf.FloorToInt(size.x);
        int y = Mathf.FloorToInt(size.y);
        int loopCount = 0;
        // The radius reaches the farthest map edge from the camera; a camera at (30, 70) gives
        // max(70, 30, 30, 70) = 70 rings.
        int loopDiametr = Mathf.Max(
            Mathf.Max(100 - cameraPosx, cameraPosx),
            Mathf.Max(100 - cameraPosy, cameraPosy));
        Vector2 badPos = InvalidFreePos;
        bool badPosFound = false;
        // The ranges are half-open, from begin to just before end, so at loopCount 0, where begin
        // equals end, no position is tested.
        while (loopCount <= loopDiametr)
        {
            int xBegin = cameraPosx - loopCount;
            int yBegin = cameraPosy - loopCount;
            int xEnd = cameraPosx + loopCount;
            int yEnd = cameraPosy + loopCount;

            for (int i = xBegin; i < xEnd; i++)
            {
                // An empty rectangle is returned at once and outranks any fallback found earlier
                // in the search.
                if (dataCore.IsMapRectEmpty(i, yBegin, x, y))
                {
                    return new Vector2(i, yBegin);
                }
                else if (AllowPutTile(new RectInt(i, yBegin, x, y), allowBuildOnRoads) && !badPosFound)
                {
                    badPos = new Vector2(i, yBegin);
                    badPosFound = true;
                }

                if (dataCore.IsMapRectEmpty(i, yEnd, x, y))
                {
                    return new Vector2(i, yEnd);
                }
                else if (AllowPutTile(new RectInt(i, yEnd, x, y), allowBuildOnRoads) && !badPosFound)
                {
                    badPos = new Vector2(i, yEnd);
                    badPosFound = true;
                }
            }
            for (int j = yBegin; j < yEnd; j++)
            {
                if (dataCore.IsMapRectEmpty(xBegin, j, x, y))
                {
                    return new Vector2(xBegin, j);
                }
                else if (AllowPutTile(new RectInt(xBegin, j, x, y), allowBuildOnRoads) && !badPosFound)
                {
                    badPos = new Vector2(xBegin, j);
                    badPosFound = true;
                }

                if (dataCore.IsMapRectEmpty(xEnd, j, x, y))
                {
                    return new Vector2(xEnd, j);
                }
                else if (AllowPutTile(new RectInt(xEnd, j, x, y), allowBuildOnRoads) && !badPosFound)
                {
                    badPos = new Vector2(xEnd, j);
                    badPosFound = true;
                }
            }
            loopCount++;
        }
        return badPos;
    }

    public static Vector2 FindBestPosForBusines(ITileBuilding building, ref bool rotated, ITileBuilding happyQuestTarget = null, bool allowBuildOnRoads = false)
    {
        // Scores every origin on the map, in both orientations, by how much happiness the building
        // would add to residences within its radius. It moves and rotates the building itself to
        // get the residences in range. Afterwards the building is left at the last position and
        // orientation tried, and rotated reports whether the winning spot was the rotated one.
        rotated = false;

        var bestSum = -1f;
        int bestPeopleAmount = 0;
        int peopleAmount = 0;
        var property = building.BuildData;
        var size = (Vector2dInt)building.Size;
        var isSquareUsual = size.x == size.y;
        // The happiness area is square when the x-radius times 2 plus width equals the y-radius
        // times 2 plus height. Rotating changes neither coverage nor score only when both the
        // footprint and this area are square.
        var isSquareRotated = property.HappinessRadiusX*2 + size.x == property.HappinessRadiusY*2 + size.y;

        var bestPos = InvalidFreePos;

        for (var i = 0; i < 100; i++)
        {
            for (var j = 0; j < 100; j++)
            {
                // A cheap 1x1 test of the origin cell skips most occupied origins before the full
                // footprint tests. It uses the default, which lets roads pass.
                if (!AllowPutTile(new RectInt(j, i, 1, 1)))
                {
                    continue;
                }
               
                var canBuild = AllowPutTile(new RectInt(j, i, size.x, size.y), allowBuildOnRoads);
                // The rotated footprint swaps width and height. It is skipped only when both the
                // footprint and the happiness area are square.
                var canBuildRotated = (!isSquareUsual || !isSquareRotated) && AllowPutTile(new RectInt(j, i, size.y, size.x), allowBuildOnRoads);
                
                
                if (canBuild)
                {
                    var sum = 0f;
                    peopleAmount = 0;

                    // Rotate() toggles orientation, so it is called only when the building is
                    // currently rotated, to bring it back to normal.
                    if (building.Rotated)
                    {
                        building.Rotate(); 
                    }
                    building.Position = new Vector2(j, i);

                    var resis = building.GetBuildingsInHappyRadius(BuildingTypeEnum.RESIDENCE, false);
                    // When a quest target is given and it is out of range, continue skips this
                    // origin entirely, including the rotated try.
                    if (happyQuestTarget != null && !resis.Contains(happyQuestTarget))
                        continue;
                    foreach (var resi in resis)
                    {
                        // Each residence adds the building's happiness profit as a fraction,
                        // capped at what that residence still lacks to reach 1. With a profit of
                        // 30, residences at 0.8 and 0.1 add 0.2 and 0.3, for a sum of 0.5.
                        var calcHappy = Mathf.Min(
                            building.BuildData.HappinessProfit*0.01f,
                            1f - resi.Happiness);
                        sum += calcHappy;
                        peopleAmount++;
                    }

                    // && binds tighter than ||, so a tie on sum is broken by more residences.
                    // bestSum starts at -1, so the first candidate with a sum of 0 still wins.
                    if ((sum > bestSum) || (sum == bestSum) && (peopleAmount > bestPeopleAmount))
                    {
                        bestPeopleAmount = peopleAmount;
                        bestSum = sum;
                        bestPos = building.Position;
                        rotated = false;
                    }

                    // When the happiness area is square, rotating the footprint does not change
                    // coverage, so once the normal orientation has been scored the rotated one is
                    // dropped. It is still scored when only the rotated footprint fits.
                    canBuildRotated &= !isSquareRotated;
                }


                if (canBuildRotated)
                {
                    var sumR = 0f;
                    peopleAmount = 0;


                    if (!building.Rotated)
                    {
                        // Brings the building into rotated orientation before it is moved and
                        // scored.
                        building.Rotate();
                    }
                    building.Position = new Vector2(j, i);
                    var resiR = building.GetBuildingsInHappyRadius(BuildingTypeEnum.RESIDENCE, false);
                    if (happyQuestTarget != null && !resiR.Contains(happyQuestTarget))
                        continue;
                    foreach (ITileBuilding resi in resiR)
                    {
                        sumR += Mathf.Min(building.BuildData.HappinessProfit*0.01f, 1f - resi.Happiness);
                        peopleAmount++;
                    }

                    if ((sumR > bestSum) || (sumR == bestSum) && (peopleAmount > bestPeopleAmount))
                    {
                        bestPeopleAmount = peopleAmount;
                        bestSum = sumR;
                        bestPos = building.Position;
                        rotated = true;
                    }
                }
            }
        }

        return bestPos;
    }
    
    public static bool IsInsideOfMap(Vector2 pos)
    {
        // Rounds to the nearest cell, then checks 0..99; 99.6 rounds to 100 and is outside, while
        // -0.4 rounds to 0 and is inside.
        int y = Mathf.RoundToInt(pos.y);
        int x = Mathf.RoundToInt(pos.x);

        if (x < 0 || y < 0 || x >= 100 || y >= 100)
        {
            return false;
        }
        return true;
    }

    private static readonly string TIME_INT_FORMAT = "{0:00}:{1:00}:{2:00}";
    public static string  timeFromInt (int time, TimeFormat format = TimeFormat.HH_MM_SS)
    {
        // Only a time of a full day or more switches to a day format. Otherwise HH_MM_SS in the
        // mask picks hours or, below 3600 seconds, minutes only. A mask that matches no branch,
        // such as MM_SS|Days with a short time, falls to the default HH:MM:SS. Days alone with a
        // short time prints 0 days.
        if ((format & TimeFormat.Days) == TimeFormat.Days && time >= DataCore.SECONDS_IN_DAY)
        {
            format = TimeFormat.Days;
        }

        else if ((format & TimeFormat.Days_Hours) == TimeFormat.Days_Hours && time >= DataCore.SECONDS_IN_DAY)
        {
            format = TimeFormat.Days_Hours;
        }

        else if ((format & TimeFormat.HH_MM_SS) == TimeFormat.HH_MM_SS && time >= 3600)
        {
            format = TimeFormat.HH_MM_SS;
        }
        else if ((format & TimeFormat.HH_MM_SS) == TimeFormat.HH_MM_SS)
        {
            format = TimeFormat.MM_SS;
        }

        switch (format)
        {
            case TimeFormat.Days:
                return Localize.Text("num_days", time / DataCore.SECONDS_IN_DAY);

            case TimeFormat.Days_Hours:
                return string.Format("{0}{1} {2}{3}", time / DataCore.SECONDS_IN_DAY, Localize.Text("d"), (time % DataCore.SECONDS_IN_DAY) / 3600, Localize.Text("h"));

            default:
            case TimeFormat.HH_MM_SS:
                // Hours are not wrapped at 24: 3725 gives "01:02:05" and 90000 gives "25:00:00".
                return string.Format(TIME_INT_FORMAT, time / 3600, (time % 3600) / 60, time % 60);

            case TimeFormat.MM_SS:
                // Hours are dropped; 125 seconds give "02:05".
                return string.Format("{0:00}:{1:00}", (time % 3600) / 60, time % 60);
        }
    }

    public static string timeFromIntLetters (int time)
    {
        // Splits the seconds into days, hours, minutes and seconds and leaves out zero parts.
        // Minutes are still shown as 0 when both hours and seconds are non-zero, so 3605 reads as
        // 1h 0m 5s with the localized unit texts. A trailing space remains when seconds are zero,
        // and a time of 0 gives "0".
        int days = time / DataCore.SECONDS_IN_DAY;
        int h = (time % DataCore.SECONDS_IN_DAY) / 3600;
        int m = (time % 3600) / 60;
        int s = time % 60;

        string str = string.Empty;

        if (days != 0)
        {
            str += Localize.Text("num_days", days) + " ";
        }

        if (h != 0)
        {
            str += h + Localize.Text("h") + " ";
        }

        if (m != 0 || (h != 0 && s != 0))
        {
            str += ((time % 3600) / 60) + Localize.Text("m") + " ";
        }

        if (s != 0)
        {
            str += s + Localize.Text("s");
        }


        if (str.Length == 0)
        {
            str = "0";
        }

        return str;
    }

    public static string CurrentTime()
    {
        DateTime now = DateTime.Now;
        // Local wall-clock time, padded as year-month-day hour:minute:second.
        return string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
    }

    public static int GetTimeStamp ()
    {
        // Whole seconds since the Unix epoch in UTC. The cast drops fractions and can only hold
        // times within int range.
        return (int) (DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public static int GetTimeStamp (DateTime dt)
    {
        // dt is converted to UTC first; a DateTime of kind Unspecified is treated as local by
        // ToUniversalTime.
        return (int) (dt.ToUniversalTime() - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public static DateTime FromTimeStampUtc (double unixtime)
    {
        // The inverse of GetTimeStamp. Fractional seconds are kept, and the result has kind Utc.
        return new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromSeconds (unixtime);
    }

    public static string returnRoman(int n)
    {
        string r = string.Empty;
        // Only 1 through 10 are mapped; any other n, including 0 and negatives, gives an empty
        // string.
        switch (n)
        {
            case 1:
                r = "I";
                break;
            case 2:
                r = "II";
                break;
            case 3:
                r = "III";
                break;
            case 4:
                r = "IV";
                break;
            case 5:
                r = "V";
                break;
            case 6:
                r = "VI";
                break;
            case 7:
                r = "VII";
                break;
            case 8:
                r = "VIII";
                break;
            case 9:
                r = "IX";
                break;
            case 10:
                r = "X";
                break;
        }
        return r;
    }

    public static string cropStringFromEndTo(tk2dTextMesh label, string text, float cutTo)
    {
        // Adds characters while the width so far, plus the next character, plus the width of ".."
        // stays below cutTo. It then appends ".." and stops. Text that fits completely gets no
        // "..". When even one character does not fit, the result is just "..".
        string textCut = string.Empty;
        float textSize = 0;
        float prefixSize = TextSizeX(label, "..");

        foreach (char c in text)
        {
            int i = c;

            tk2dFontChar charDesc;

            // The font stores glyphs either in a dictionary or in an array indexed by character
            // code. Characters that are missing fall back to glyph 0 in both cases.
            if (label.font.useDictionary)
            {
                if (!label.font.charDict.ContainsKey(i))
                {
                    i = 0;
                }
                charDesc = label.font.charDict[i];
            }
            else
            {
                if (i >= label.font.chars.Length)
                {
                    i = 0;
                }
                charDesc = label.font.chars[i];
            }
            // Same per-glyph width formula as TextSizeX, so the two measurements agree.
            float charWidth = (charDesc.advance + label.Spacing) * label.scale.x;

            if ((textSize + charWidth + prefixSize < cutTo))
            {
                textSize += charWidth;
                textCut += c;
            }
            else
            {
                textCut += "..";
                break;
            }
        }

        return textCut;
    }

    public static float TextSizeX(tk2dTextMesh label, string text)
    {
        float textSize = 0;
        // The text is measured after the same number reformat that FormateNumberString applies, so
        // "1234" is measured as "1,234" in English.
        if (label.numbersFormatting)
        {
            text = FormateNumberString(text);
        }

        foreach (char c in text)
        {
            int i = c;

            tk2dFontChar charDesc;

            if (label.font.useDictionary)
            {
                if (!label.font.charDict.ContainsKey(i))
                {
                    i = 0;
                }
                charDesc = label.font.charDict[i];
            }
            else
            {
                if (i >= label.font.chars.Length)
                {
                    i = 0;
                }
                charDesc = label.font.chars[i];
            }
            // Each glyph contributes its advance plus the label spacing, scaled by the label's x
            // scale.
            textSize += (charDesc.advance + label.Spacing) * label.scale.x;
        }

        return textSize;
    }

    private static string FormateNumberString(string text)
    {
        // Built on every call only to read the ru-RU group separator, which is swapped for the
        // invariant one on the English and default path.
        CultureInfo cultureInfoRU = CultureInfo.CreateSpecificCulture("ru-RU");
        CultureInfo cultureInfo;
        string lang = Localize.GetISO639_1_LanguageCode();
        switch (lang)
        {
            case "ru":
                cultureInfo = CultureInfo.CreateSpecificCulture("ru-RU");
                break;
            case "es":
                cultureInfo = CultureInfo.CreateSpecificCulture("es-ES");
                break;
            default:
            case "en":
                cultureInfo = CultureInfo.CreateSpecificCulture("en-US");
                // Only the English and default path rewrites separators before parsing; the ru and
                // es paths parse the text as it is.
                text = text.Replace(cultureInfoRU.NumberFormat.NumberGroupSeparator,
                    CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator);
                break;
        }

        int numericValueInt;
        // The "+" sign is noted here because "N0" formatting drops it; it is put back after
        // formatting.
        bool isPlus = text.StartsWith("+");
        // Only text that parses as a whole integer under invariant rules is reformatted. With "N0"
        // in the chosen culture, "+1234" becomes "+1,234" in English. Anything else is returned
        // unchanged.
        if (
            int.TryParse(text, NumberStyles.Number,
                CultureInfo.InvariantCulture, out numericValueInt))
        {
            text = (isPlus ? "+" : string.Empty) + numericValueInt.ToString("N0", cultureInfo);
        }
        return text;
    }

    public static void FitInSizeWithDownScale(tk2dTextMesh label, string text, float boundsX, int maxLines, float downScale)
    {
        // Wraps words at boundsX / downScale, because the result may be drawn at downScale. After
        // wrapping, it chooses scale 1 or downScale. With boundsX 200 and downScale 0.8, lines
        // wrap at 250 units.
        float summ = 0;
        string ctext = string.Empty;
        int lines = 1;

        // Scale is reset so that TextSizeX and the final size estimate measure at scale one.
        label.scale = Vector3.one;
        // Splits on the two-character sequence backslash-n found in the text, not on real
        // newlines. Empty segments are dropped.
        var linesSplit = text.Split(new[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in linesSplit)
        {

            List<string> words = new List<string>();
            words = new List<string>(line.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries));
            // Every segment after the first starts on a new line with its width count reset.
            if (ctext.Length > 0)
            {
                ctext += System.Environment.NewLine;
                lines++;
                summ = 0;
            }
            // A special euro-symbol word is glued onto the word before it. i only advances when
            // nothing is merged, so a run of such words all join the same word.
            for (int i = 0; i < words.Count;)
            {
                if (i > 0 && Localize.IsSpecSymbolEuro(words[i]))
                {
                    words[i - 1] = words[i - 1] + words[i];
                    words.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            string cLine = String.Empty;
            foreach (string word in words)
            {
                float thisWordSize = Utilities.TextSizeX(label, word + " ");
                if (summ + thisWordSize < boundsX / downScale)
                {
                    cLine += word + " ";
                    summ += thisWordSize;
                }
                else
                {
                    // Flushes the current line. When the first word of a line is itself too wide,
                    // cLine is empty and no blank line is added.
                    ctext += cLine + (cLine.Length > 0 ? System.Environment.NewLine : String.Empty);
                    lines += cLine.Length > 0 ? 1 : 0;
                    if (thisWordSize >= boundsX / downScale)
                    {
                        // A word wider than the limit on its own is cut with "..".
                        cLine = cropStringFromEndTo(label, word, boundsX / downScale) + " ";
                    }
                    else
                    {
                        cLine = word + " ";
                    }
                    summ = thisWordSize;
                }
                // Stops adding words to this segment once maxLines is reached; later segments are
                // still appended.
                if (lines >= maxLines)
                {
                    break;
                }

            }
            ctext += cLine;

        }

        var modif = 1f;

        // Downscales when the text is wider than boundsX at scale one, or when it has more than
        // one line.
        if (label.GetEstimatedMeshBoundsForString(ctext).size.x > boundsX || lines > 1)
        {
            modif = downScale;
        }

        label.scale = new Vector3(modif, modif, 1f);

        label.text = ctext.Trim();
        label.Commit();
    }

    public static int FitTextInSizeByXReturnLines(tk2dTextMesh label, string text, float boundsX, int maxLines)
    {
        // Same wrapping as FitInSizeWithDownScale, but at the full boundsX with no scaling. It
        // returns the number of lines it counted. The text is not trimmed, so a trailing space
        // stays.
        float summ = 0;
        string ctext = string.Empty;
        int lines = 1;

        // Real newlines are removed, so only the backslash-n markers start new lines.
        text = text.Replace(Environment.NewLine, string.Empty);

        var linesSplit = text.Split(new[]{"\\n"}, StringSplitOptions.RemoveEmptyEntries);
        bool isEngLocalization = false;
        
        foreach (string line in linesSplit)
        {

            List<string> words = new List<string>();
            words = new List<string>(line.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries));
            if (ctext.Length > 0)
            {
                ctext += System.Environment.NewLine;
                lines++;
                summ = 0;
            }

            for (int i = 0; i < words.Count;)
            {
                if (i > 0 && Localize.IsSpecSymbolEuro(words[i]))
                {
                    words[i - 1] = words[i - 1] + words[i];
                    words.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }


            string cLine = String.Empty;
            foreach (string word in words)
            {
                // isEngLocalization stays false here, so every word is measured and written with a
                // trailing space.
                float thisWordSize = Utilities.TextSizeX(label, word + (isEngLocalization ? String.Empty : " "));
                if (summ + thisWordSize < boundsX)
                {
                    cLine += word + (isEngLocalization ? String.Empty : " ");
                    summ += thisWordSize;
                }
                else
                {
                    ctext += cLine + (cLine.Length > 0 ? System.Environment.NewLine : String.Empty);
                    lines += cLine.Length > 0 ? 1 : 0;
                    if (thisWordSize >= boundsX)
                    {
                        cLine = cropStringFromEndTo(label, word, boundsX) + (isEngLocalization ? String.Empty : " ");
                    }
                    else
                    {
                        cLine = word + (isEngLocalization ? String.Empty : " ");
                    }
                    summ = thisWordSize;
                }
                if (lines >= maxLines)
                {
                    break;
                }

            }
            ctext += cLine;
            
        }

        label.text = ctext;
        label.Commit();

        return lines;
    }

    public static void setText(tk2dTextMesh label, string text, TextMesh arialLabel)
    {
        // If any character has no glyph in the font's dictionary, the tk2d label is hidden. The
        // text then goes to the ordinary TextMesh, cut to the number of characters that
        // SYMBOL_WIDTH allows. Otherwise the label shows the text and the fallback label is
        // hidden.
        text = text ?? string.Empty;
        if (label != null)
        {
            bool needArialLabel = false;
            for (int i = 0; i < text.Length; i++)
            {
                // Only charDict is checked, even for fonts that look up glyphs in the chars array.
                if (!label.font.charDict.ContainsKey(text[i]))
                {
                    needArialLabel = true;
                    break;
                }
            }
            // The tk2d label's visibility is set before the branch, whether or not a fallback
            // label exists.
            label.gameObject.SetActive(!needArialLabel);
            if (!needArialLabel)
            {
                label.text = text;
                label.Commit();

                // An attached LocalizeTextField refits the text and resizes its background after
                // each change.
                LocalizeTextField locTextField = label.GetComponent<LocalizeTextField>();
                if (locTextField != null)
                {
                    locTextField.FitText();
                    locTextField.ReasizeBackground();
                }
               
                // Unity's bool conversion is false for both null and destroyed objects.
                if (arialLabel)
                {
                    arialLabel.gameObject.SetActive(false);
                }
            }
            else if (arialLabel != null)
            {
                int maxWidth = label.wordWrapWidth;
                // Converts the wrap width to a whole character count; a wrap width of 100 allows
                // floor(100 / 36.36) = 2 characters.
                maxWidth = Mathf.FloorToInt(maxWidth/SYMBOL_WIDTH);

                if (text.Length > maxWidth)
                {
                    text = text.Substring(0, maxWidth);
                }

                arialLabel.gameObject.SetActive(true);
                arialLabel.text = text;
            }
        }
        else if (arialLabel != null)
        {
            arialLabel.gameObject.SetActive(true);
            arialLabel.text = text;
        }

    }

    public static void setText(tk2dTextMesh label, string text)
    {
        text = text ?? string.Empty;
        if (label != null)
        {
            label.text = text;
            label.Commit();
            LocalizeTextField locTextField = label.GetComponent<LocalizeTextField>();
            if (locTextField != null)
            {
                locTextField.FitText();
                locTextField.ReasizeBackground();
            }
        }
    }

    public static void setText(tk2dTextMesh label, object textObject)
    {
        // Formatting with "{0}" turns a null object into an empty string.
        setText(label, string.Format("{0}", textObject));
    }

    public static void setProgressInt(GUIProgressBar progressBar, tk2dTextMesh txtValue, int value, int maxValue)
    {
        // A maxValue of 0 or less shows an empty bar instead of dividing by zero. The text reads
        // value/max, for example "3/10".
        progressBar.setValue(maxValue > 0 ? ((float)value / maxValue) : 0);
        setText(txtValue, value.ToString() + "/" + maxValue.ToString());
    }

    public static DateTime ParseDateTime(string sDateTime, DateTime def)
    {
        // The string must be exactly 14 characters. Fields are taken by offset: minute at 0, hour
        // at 3, day at 6, month at 9, two-digit year at 12, with the year added to 2000.
        // Separators are not checked. Non-digit fields make int.Parse throw, and out-of-range
        // values make the DateTime constructor throw.
        const string timeFormat = "mm/hh/DD/MM/YY";
        if (string.IsNullOrEmpty(sDateTime) || (sDateTime.Length != timeFormat.Length))
        {
            return def;
        }
        int year = int.Parse(sDateTime.Substring(timeFormat.Length - 2, 2));
        int month = int.Parse(sDateTime.Substring(timeFormat.Length - 5, 2));
        int day = int.Parse(sDateTime.Substring(timeFormat.Length - 8, 2));
        int hour = int.Parse(sDateTime.Substring(timeFormat.Length - 11, 2));
        int minute = int.Parse(sDateTime.Substring(timeFormat.Length - 14, 2));

        return new DateTime(2000 + year, month, day, hour, minute, 0);
    }

    public static string GetYacheykiStringRus(int n)
    {
        // Picks one of three fixed strings by n: 1 or 21, then 2 to 4, then everything else. So 22
        // and 5 both get the default.
        string r = "yacheek";
        if (n == 1 || n == 21)
        {
            r = "yacheyku";
        }
        else if (n == 2 || n == 3 || n == 4)
        {
            r = "yacheyki";
        }
        return r;

    }

    public static string convertFromUURLEncode(string n)
    {
        // Replaces each "u0" followed by hex with one character. The four hex digits start at the
        // '0', so "xu0041y" gives "xAy", and only codes 0000 to 0FFF can match. i += 4 plus the
        // loop's i++ skips the whole five-character sequence. i < Length - 4 keeps the substring
        // in range, so a sequence right at the end is left as text.
        string result = string.Empty;
        int code;
        for (int i = 0; i < n.Length; i++)
        {
            if (i < n.Length - 4 && n.Substring(i, 2) == "u0" &&
                                        int.TryParse(n.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
            {
                result += Char.ConvertFromUtf32(code);
                i += 4;
            }
            else
            {
                result += n[i];
            }
        }
        return result;
    }

    public static bool isDevicePhone()
    {
        // A set override wins. Otherwise a new Java class handle is created on each call and its
        // static IsPhone is asked, which needs the Android runtime.
        if (MacroClass.isDevicePhoneOverride != null)
            return (bool)MacroClass.isDevicePhoneOverride;

        AndroidJavaClass javac = new AndroidJavaClass("com.ixvevik.aquapolisgame.Utilities");
        return javac.CallStatic<bool>("IsPhone");
    }

    /// <summary>
    /// Межразмерное для иконки дома спрайта (слайсованного).
    /// </summary>
    public static float SlicedSpriteBorderLeftDimension(tk2dSlicedSprite sprite)
    {
        // Converts the left border into the sprite's local units: border times mesh width
        // (positions[1].x - positions[0].x) divided by the texel size in x.
        var texelSize = sprite.CurrentSprite.texelSize.x;
        Vector3[] vectors = sprite.CurrentSprite.positions;
        float unitSize = vectors[1].x - vectors[0].x;

        return sprite.borderLeft * unitSize / texelSize;
    }

    /// <summary>
    /// Межразмерное для иконки дома спрайта (слайсованного).
    /// </summary>
    public static float SlicedSpriteBorderRightDimension(tk2dSlicedSprite sprite)
    {
        // Same conversion as the left border, using borderRight.
        var texelSize = sprite.CurrentSprite.texelSize.x;
        Vector3[] vectors = sprite.CurrentSprite.positions;
        float unitSize = vectors[1].x - vectors[0].x;

        return sprite.borderRight * unitSize / texelSize;
    }

    /// <summary>
    /// Межразмерное для иконки дома спрайта (слайсованного).
    /// </summary>
    public static float SlicedSpriteBorderTopDimension(tk2dSlicedSprite sprite)
    {
        // Vertical version: uses the mesh height (positions[2].y - positions[0].y) and the texel
        // size in y.
        var texelSize = sprite.CurrentSprite.texelSize.y;
        Vector3[] vectors = sprite.CurrentSprite.positions;
        float unitSize = vectors[2].y - vectors[0].y;

        return sprite.borderTop * unitSize / texelSize;
    }

    /// <summary>
    /// Межразмерное для иконки дома спрайта (слайсованного).
    /// </summary>
    public static float SlicedSpriteBorderBottomDimension(tk2dSlicedSprite sprite)
    {
        // Same vertical conversion, using borderBottom.
        var texelSize = sprite.CurrentSprite.texelSize.y;
        Vector3[] vectors = sprite.CurrentSprite.positions;
        float unitSize = vectors[2].y - vectors[0].y;

        return sprite.borderBottom * unitSize / texelSize;
    }

    public static float SpriteDimensionX(tk2dSprite sprite)
    {
        // The same mesh-width-to-texel ratio as the border methods, without a border factor.
        var texelSize = sprite.CurrentSprite.texelSize.x;
        Vector3[] vectors = sprite.CurrentSprite.positions;
        float unitSize = vectors[1].x - vectors[0].x;

        return unitSize / texelSize;
    }

    /// <summary>
    /// Еденицы в пиксели на данном устройстве. Для иконки дома такой размер должен стоять в plist.
    /// </summary>
    /// <returns></returns>
    public static Vector2 GuiFixedPixelSize()
    {
        // Scales the GUI camera's pixel size by the screen size relative to a reference
        // resolution: 800x480 on phones and 1024x768 otherwise. A phone screen 1600 pixels wide
        // doubles x.
        if (isDevicePhone())
        {
            return new Vector2(SceneControl.guiCameraPixelSize.x * Screen.width / 800,
                SceneControl.guiCameraPixelSize.y * Screen.height / 480);
        }
        else
        {
            return new Vector2(SceneControl.guiCameraPixelSize.x * Screen.width / 1024,
                SceneControl.guiCameraPixelSize.y * Screen.height / 768);
        }
    }

    public static void ShowTileOnMap(ITileBuilding tile)
    {
        // After a 0.2 s delay the camera moves to the tile over 0.3 s and an arrow is placed on
        // it. The tile is captured by the closure, so it must still be valid when the timer fires.
        Timer.Delay(0.2f, () =>
        {
            SceneControl.Instance.MoveCamToBuilding(tile, 0.3f, false);
            Render.Instance.MakeArrowForTile(tile);
        });
    }

    public static void findAndMarkTileWithId(string id,ProductData product) 
    {

		// Only the empty string returns early, before any window is closed.
		if(id == string.Empty)
			return;
        
        WindowsController.Instance.CloseAllWindows();
        ITileBuilding tile = findBuildingForMark(id,product);
        if(tile != null)
        {
            // Duration 0 jumps the camera at once. When no building matches, the store window is
            // queued with the id instead.
            SceneControl.Instance.MoveCamToPosition(new Vector2(tile.Transform.position.x,tile.Transform.position.y),0);
            Render.Instance.MakeArrowForTile(tile,product);
        }
        else
        {
            WindowsController.EnqueueWindow(Prefabs.WindowStore, id);
        }
    }

    private static ITileBuilding findBuildingForMark(string id,ProductData product = null)
    {
        // Picks a building to point at, trying groups in order and choosing at random within each.
        // The groups are: waiting to hand over this product; producing this product; not broken
        // and able to make the product; not broken and waiting for any collection; any not broken;
        // any at all. A null product never matches the first two groups.
        TileLayerBuildings buildingLayer = Render.Getlayer_Buildings();

        List<ITileBuilding> buildings;
        // A special production id is matched by the name of its base building, not by the id
        // itself.
        if (TileSpecialBuilding.IsSpecialProduction(id))
        {
            var original_id = TileSpecialBuilding.FindByProduction(id).TileBuildingName;
            buildings = buildingLayer.FindTiles<ITileBuilding>(t => t.Name == original_id).ToList();    
        }
        else
        {
            buildings = buildingLayer.FindTiles<ITileBuilding>(t => t.Name == id).ToList();    
        }
        
        if (buildings.Count == 0)
        {
            return null;
        }
        
        ITileBuilding  res;

        // TryGetRandomElement returns false for an empty list, which moves the search on to the
        // next group.
        var availableForCollect = buildings.FindAll(x=> x.IsWaitingForProductCollect && x.ActiveProduct!= null && x.ActiveProduct == product);
        if(availableForCollect.TryGetRandomElement(out res)) 
            return res;

        var onWorkList = buildings.FindAll(x=>x.BuildState == BuildingState.PRODUCTION && x.ActiveProduct!= null && x.ActiveProduct == product);
        if(onWorkList.TryGetRandomElement(out res)) 
            return res;

        var workableList = buildings.FindAll(x => !x.IsProductionBroken);
        var makeProductList = workableList.FindAll(x=>x.IsProductionBuildingCanMakeProduct);
        if(makeProductList.TryGetRandomElement(out res)) 
            return res;

        var waitingForCollectList = workableList.FindAll(x=>x.IsWaitingForProductCollect);
        if(waitingForCollectList.TryGetRandomElement(out res)) return res;

        if(workableList.TryGetRandomElement(out res)) return res;
        if(buildings.TryGetRandomElement(out res)) return res;

        return null;
    }

    public static ALNOMEX.JsonObject GetNeedItemsJson()
    {
        var json = new JsonObject();
        Dictionary<string, int> neededItems = GetNeededElements();
        // The shortfall map goes under "inventory_need". It is null when the buildings layer is
        // missing.
        json.Add("inventory_need", neededItems);
        return json;
    }

    private static Dictionary<string, int> GetNeededElements()
    {
        // For each broken production building, adds how much of each repair item is missing from
        // storage, summed by item name. Each building is compared with the whole stock on its own:
        // with 1 in stock, needs of 3 and 2 add 2 + 1 = 3.
        Dictionary<string, int> returnedDictionary = new Dictionary<string, int>();
        
        TileLayerBuildings buildingLayer = Render.Getlayer_Buildings();
        if (buildingLayer == null)
        {
            return null;
        }
         
        var breaks = buildingLayer.FindTiles<ITileBuilding>(t => ((t.BuildType == BuildingTypeEnum.PRODUCTION) && (t.BuildState == BuildingState.PRODUCTION_BREAKDOWN))).ToList();

        foreach (TileBuilding element in breaks)
        {
            var breakdown = element.ActiveBreakdown;
            foreach (var item in breakdown.ItemsToRepair)
            {
                var delta = 0;
                if (!DataCore.Instance.collectionStorage.ContainsKey(item.RepairItem.Name))
                {
                    delta = item.Count;
                }
                else if(DataCore.Instance.collectionStorage[item.RepairItem.Name] < item.Count)
                {
                        delta = item.Count - DataCore.Instance.collectionStorage[item.RepairItem.Name];
                }
                // Items that are fully in stock add nothing and create no entry.
                if(delta <= 0)
                    continue;
                
                if (returnedDictionary.ContainsKey(item.RepairItem.Name))
                {
                    returnedDictionary[item.RepairItem.Name] += delta;
                }
                else
                {
                    returnedDictionary.Add(item.RepairItem.Name, delta);
                }
            }
        }
        return returnedDictionary;
    }

    public static bool IsTilesColoredEqual(string name1, string name2)
    {
        // True only when both names are known, building1 is not blue, and both groups are non-null
        // and equal. Only building1's colour is checked.
        if (DataCore.Instance != null && DataCore.Instance.buildData != null &&
            DataCore.Instance.buildData.ContainsKey(name1) && DataCore.Instance.buildData.ContainsKey(name2))
        {
            var building1 = DataCore.Instance.buildData[name1];
            var building2 = DataCore.Instance.buildData[name2];

            if (building1.Color != BuildingColorEnum.Blue &&
                building1.Group != null && building2.Group != null && building1.Group.Equals(building2.Group))
            {
                return true;
            }
        }
        return false;
    }

    public static Vector3 GuiToWorld(Vector3 guiPos)
    {
        // Goes from the GUI camera's world space to screen space and on to the main camera's world
        // space. The screen point's z, its depth from the GUI camera, is used as the distance from
        // the main camera.
        return Camera.main.ScreenToWorldPoint(SceneControl.Instance.guiCamera.WorldToScreenPoint(guiPos));
    }

    public static Vector3 WorldToGui(Vector3 worldPos)
    {

        // The reverse of GuiToWorld: main camera world space, then screen space, then GUI camera
        // world space, with depth carried the same way.
        return SceneControl.Instance.guiCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(worldPos));
    }
}
