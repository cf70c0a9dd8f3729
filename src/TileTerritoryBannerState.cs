/// <summary>
/// Whether a territory tile can be bought with coins or with rubies, or is unavailable because of
/// level.
/// </summary>
public enum TileTerritoryBannerState
{
	CanBuyByCoins,
	CanBuyByRubies,
	UnavailableByLevel,
}
