// The save versions the state loaders test for, as BinarySaveFormat values so they compare with a loaded save's format.
public static class StateFormat
{
	public const BinarySaveFormat kStateFormat13 = (BinarySaveFormat)13;
	public const BinarySaveFormat kStateFormat14 = (BinarySaveFormat)14;
	public const BinarySaveFormat CompactActualWidgetsState = BinarySaveFormat.READVERSION_DATA_VAULT;
	public const BinarySaveFormat GenericConfigAdded = (BinarySaveFormat)16;
	public const BinarySaveFormat Last = BinarySaveFormat.READVERSION_STATE_STRING_MAP;
}
