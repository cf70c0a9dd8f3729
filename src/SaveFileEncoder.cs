/*
 * Save bytes travel as LZMA-compressed Base64 text; Decode reverses Encode.
 */
using ALNOMEX;

internal class SaveFileEncoder
{
	public static string Encode(byte[] data)
	{
		return Digest.ToBase64(Digest.CompressLZMA(data));
	}

	public static byte[] Decode(string data)
	{
		return Digest.DecompressLZMA(Digest.FromBase64(data));
	}
}
