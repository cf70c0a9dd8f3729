// CRC-32 (the zip/PNG polynomial) over part of a byte array; the seed continues an earlier checksum (0 to start).
namespace ALNOMEX
{
	public static class Crc32
	{
		static readonly uint[] Table = MakeTable();

		static uint[] MakeTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		public static uint ComputeChecksum(byte[] data, int offset, int count, uint seed = 0)
		{
			uint crc = ~seed;
			for (int i = offset; i < offset + count; i++)
				crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return ~crc;
		}
	}
}
