/*
 * Tile layer for pickups, whose tiles are not written by Save.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileLayerPickups : TileLayer
{
    public static class Factory 
    {
        internal static TileLayerPickups Construct(Vector2 LayerPosition)
        {
            return new TileLayerPickups(LayerPosition);
        }
    }

    public TileLayerPickups(Vector2 Position)
        : base(Position, DataCore.Layer.PICKUPS)
    {
    }

    public override bool Save(IStateWriteFlow flow)
    {
        // Removes every tile before base.Save, iterating a copy backward because RemoveTile
        // changes AllTiles.
        var list = new List<ITileSprite>(AllTiles);
        for (int i=list.Count-1;i>=0;--i)
        {
            RemoveTile(list[i]);
        }
        return base.Save(flow);
    }
}
