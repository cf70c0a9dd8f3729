/// <summary>
/// Integer mode constants for Samsung in-app purchase: -1 is a test failure, 0 is commercial, and 1
/// is a test success.
/// </summary>
public static class SamsungIapMode
{
	public const int TEST_FAIL = -1;
	public const int COMMERCIAL = 0;
	public const int TEST_SUCCESS = 1;
}
