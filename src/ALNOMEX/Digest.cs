// Hashes (MD5, SHA-256 as lowercase hex), Base64, and LZMA packing of byte blobs (the cloud save).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SharpCompress.Compressors.LZMA;

namespace ALNOMEX
{
	public static class Digest
	{
		public static string MD5(string text)
		{
			// Null text hashes as the empty string; both MD5 overloads return 32 lowercase hex
			// digits.
			return MD5(Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		public static string MD5(byte[] data)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return ToHex(md5.ComputeHash(data));
		}

		public static string SHA256(string text)
		{
			return SHA256(Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		public static string SHA256(byte[] data)
		{
			using (var sha = System.Security.Cryptography.SHA256.Create())
				return ToHex(sha.ComputeHash(data));
		}

		public static string ToBase64(byte[] data)
		{
			return Convert.ToBase64String(data);
		}

		public static byte[] FromBase64(string text)
		{
			return Convert.FromBase64String(text);
		}

		// The .lzma layout: 5 bytes of coder properties, the unpacked length as a little-endian Int64, then the packed stream.
		public static byte[] CompressLZMA(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				// Skips the 13 header bytes so the packed stream lands after them; the header is
				// filled in once packing is done.
				output.Position = 13;
				byte[] properties;
				using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, output))
				{
					// The coder properties are taken while the stream is open and later copied
					// into the first 5 bytes of the result.
					properties = lzma.Properties;
					lzma.Write(data, 0, data.Length);
				}
				byte[] result = output.ToArray();
				Buffer.BlockCopy(properties, 0, result, 0, 5);
				// For 1000 input bytes, bytes 5 to 12 hold the length 1000; empty input still gets
				// a header with length 0.
				BitConverterExtensions.Write((long)data.Length, result, 5);
				return result;
			}
		}

		public static byte[] DecompressLZMA(byte[] packed)
		{
			if (packed == null || packed.Length < 13)
				throw new InvalidDataException("LZMA data is shorter than its header.");
			var properties = new byte[5];
			Buffer.BlockCopy(packed, 0, properties, 0, 5);
			int offset = 5;
			long length = packed.ReadInt64(ref offset);
			// The length sizes a single byte array, so it must fit in an int; a negative or larger
			// value is refused.
			if (length < 0 || length > int.MaxValue)
				throw new InvalidDataException("Bad LZMA unpacked length " + length + ".");
			var result = new byte[length];
			using (var input = new MemoryStream(packed, 13, packed.Length - 13))
			using (var lzma = new LzmaStream(properties, input, packed.Length - 13, length))
			{
				int read = 0;
				// A stream read may return fewer bytes than asked, so reading repeats until the
				// array is full; a read of zero or less before that throws.
				while (read < result.Length)
				{
					int n = lzma.Read(result, read, result.Length - read);
					if (n <= 0)
						throw new EndOfStreamException("LZMA data ended after " + read + " of " + length + " bytes.");
					read += n;
				}
			}
			return result;
		}

		static string ToHex(byte[] hash)
		{
			var sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
