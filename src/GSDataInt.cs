// An integer game constant.
public class GSDataInt : GameSettingsDataItem
{
	public int dataValue;
}
