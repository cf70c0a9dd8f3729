// A float game constant.
public class GSDataFloat : GameSettingsDataItem
{
	public float dataValue;
}
