// Bit operations used by the building layout hash.
public static class BinaryUtils
{
	public static uint RotateLeft(uint value, int count)
	{
		count &= 31;
		return (value << count) | (value >> ((32 - count) & 31));
	}
}
