// One named value of the binary game constants file that SettingData reads.
public abstract class GameSettingsDataItem
{
	// The type tag written before each value in the file (an Int32).
	public enum settingsDataType
	{
		SETTINGS_INT = 0,
		SETTINGS_FLOAT = 1,
		SETTINGS_INTARRAY = 2,
		SETTINGS_STRING = 3
	}

	public string dataName;
}
