/*
 * Air layer, whose loaded tiles TileLayer discards. Its Factory only wraps the protected
 * constructor.
 */
using ALNOMEX;
using UnityEngine;

public class TileLayerAir : TileLayer
{
    protected TileLayerAir(Vector2 Position) : base(Position, DataCore.Layer.AIR)
    {
    }

    public static class Factory
    {
        internal static TileLayerAir Construct(Vector2 LayerPosition)
        {
            return new TileLayerAir(LayerPosition);
        }
    }
}
