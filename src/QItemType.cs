/// <summary>
/// Item kinds: None, the currencies, spins, products and inventory items.
/// </summary>
public enum QItemType
{
    None,
    Coins,
    Rubies,
    Spins,
    HolidayMoney,
    Product,
    Inventory,
}
