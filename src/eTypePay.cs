/// <summary>
/// Payment methods: real money or rubies.
/// </summary>
public enum eTypePay
{
	PAY_REAL,
	PAY_RUBIES,
}
