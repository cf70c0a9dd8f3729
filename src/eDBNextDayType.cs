/// <summary>
/// Kinds of next-day item: none, money, key or chest.
/// </summary>
public enum eDBNextDayType
{
	NONE,
	MONEY,
	KEY,
	CHEST
}
