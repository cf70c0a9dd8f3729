/// <summary>
/// The three currencies: coins, rubies and holiday money.
/// </summary>
public enum MoneyType
{
	COINS,
	RUBIES,
    HOLIDAY
}
