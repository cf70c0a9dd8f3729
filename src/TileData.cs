// The saved part common to all tile sprites (what follows the record header written by TileSprite.Save).
public abstract class TileData : ITileData
{
    public bool rotated;

    public virtual void Load(IStateLoadContext context)
    {
        rotated = context.reader.ReadBoolean();
    }
}
