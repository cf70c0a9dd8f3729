/*
 * Enumerations for the Chartboost SDK: click error kinds, level categories and status-bar handling
 * modes.
 */
namespace ChartboostSDK
{
	public enum CBClickError
	{
		UriInvalid,
		UriUnrecognized,
		AgeGateFailure,
		Internal
	}

	public enum CBLevelType
	{
		/// <summary>
		/// Numbering starts at 1, so CURRENT_AREA is 2 and OTHER_NONSEQUENTIAL is 5, and no member
		/// has the value 0.
		/// </summary>
		HIGHEST_LEVEL_REACHED = 1,
		CURRENT_AREA,
		CHARACTER_LEVEL,
		OTHER_SEQUENTIAL,
		OTHER_NONSEQUENTIAL
	};

	public enum CBStatusBarBehavior
	{
		Ignore,
		RespectButtons,
		Respect
	}
}
