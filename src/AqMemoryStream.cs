// Bytes kept as a serialized field of a scene component (BinaryDataHolder writes them out to a file).
using System;
using UnityEngine;

[Serializable]
public class AqMemoryStream
{
	[SerializeField] private byte[] data = new byte[0];

	public long Length { get { return data == null ? 0 : data.Length; } }

	public byte[] GetBuffer()
	{
		return data ?? new byte[0];
	}
}
