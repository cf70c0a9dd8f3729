// A ground tile of the territory editor: one map cell that belongs to territory numTerritory.
using System.IO;
using UnityEngine;

public class TileTerritory : TileSprite
{
    public static class Factory
    {
        public static TileTerritory Create(string name, Vector2 position, int territoryNum)
        {
            // Position is set before InitSprites, and the sprite tint comes from the territoryNum
            // given here.
            TileTerritory tile = new TileTerritory(name, territoryNum);
            tile.Size = Vector2.one;
            tile.Position = position;
            tile.InitSprites();
            return tile;
        }
    }

    public int numTerritory { get; private set; }

    public TileTerritory(string name, int territoryNum)
        : base(name, TileObject.eTileObjectType.Territory, true)
    {
        numTerritory = territoryNum;
        Size = Vector2.one;
    }

    public override void InitSprites()
    {
        base.InitSprites();
        // Each territory number gets its own tint, so neighbouring territories are told apart.
        int n = numTerritory + 1;
        // Example: territory 0 gives n = 1 and the color (97, 57, 151)/255. Territory 2 gives n =
        // 3 and (35, 171, 197)/255, since 291 and 453 wrap past 256. The +1 keeps territory 0 from
        // coming out black.
        SetColor(new Color((n * 97 % 256) / 255f, (n * 57 % 256) / 255f, (n * 151 % 256) / 255f, 1f));
    }

    public override bool Save(IStateWriteFlow flow)
    {
        base.Save(flow);
        // The number follows the common record, and TileTerritoryData.Load reads it right after
        // base.Load, so both sides must keep this order.
        flow.writer.Write(numTerritory);
        return true;
    }

    class TileTerritoryData : TileData
    {
        public int numTerritory;

        public override void Load(IStateLoadContext context)
        {
            base.Load(context);
            numTerritory = context.reader.ReadInt32();
        }
    }

    protected override TileData CreateLoadData()
    {
        return new TileTerritoryData();
    }

    public override void ApplyData(ITileData data)
    {
        base.ApplyData(data);
        // Sprites that already exist keep their old tint until a later InitSprites runs; in
        // FromReader, that is PostLoad.
        numTerritory = ((TileTerritoryData)data).numTerritory;
    }
}
