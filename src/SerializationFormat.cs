// The early save version up to which a tile layer record carried an extra string, as a BinarySaveFormat value.
public static class SerializationFormat
{
	public const BinarySaveFormat V2 = (BinarySaveFormat)2;
}
