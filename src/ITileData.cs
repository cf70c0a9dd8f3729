// The saved part of one map tile, read from the save before it is applied to the tile.
public interface ITileData
{
    void Load(IStateLoadContext context);
}
