/*
 * Groups flowers, garbage and roads as ground services, and defines a product-carrying context
 * struct with an all-default Empty value.
 */
#region ITIleSpriteExtensions

public static class ITileSpriteExtensions
{
    public static bool IsGroundService(this ITileSprite t)
    {
        return t.IsFlower || t.IsGarbage || t.IsRoad;
    }
}

#endregion ITileSpriteExtensions


public struct SelectTileContext
{
    public ProductData product;

    public static readonly SelectTileContext Empty = default(SelectTileContext);
}
