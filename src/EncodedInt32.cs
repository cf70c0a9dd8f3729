// An int that is not kept as itself in memory (xor-ed with a key of its own); converts to and from int both ways.
public struct EncodedInt32
{
	static readonly System.Random sKeys = new System.Random();

	readonly int mKey;
	readonly int mEncoded;

	EncodedInt32(int value)
	{
		mKey = sKeys.Next();
		mEncoded = value ^ mKey;
	}

	public static implicit operator int(EncodedInt32 value)
	{
		return value.mEncoded ^ value.mKey;
	}

	public static implicit operator EncodedInt32(int value)
	{
		return new EncodedInt32(value);
	}

	public override string ToString()
	{
		return ((int)this).ToString();
	}
}
