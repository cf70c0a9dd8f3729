// An integer list game constant.
using System.Collections.Generic;

public class GSDataIntArray : GameSettingsDataItem
{
	public List<int> dataValue = new List<int>();
}
