// A string game constant.
public class GSDataString : GameSettingsDataItem
{
	public string dataValue;
}
