/// <summary>
/// Game item kinds, from currencies, spins and products to boxes and promotional items.
/// </summary>
public enum eItemType
{
	NONE,
	COLLECTION,
	PRODUCT,
	RUBIES,
	COINS,
	SPIN,
	GEM,
	MYSTERYBOX,
	HOLIDAY,
	PROMO_SUBSCRIPTION,
	PROMO_25SPINS,
	DECORBOX
}
