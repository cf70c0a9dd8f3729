// Engine-side helpers: layers and walks of a whole hierarchy, and the binary save format's fences, vectors and UTF-8 strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static partial class UnityExtension
{
	// Marker written between save records; reading it back checks that the reader is still aligned with the writer.
	static readonly byte[] DefaultFence = { 0x46, 0x4E, 0x43, 0x45 };

	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		if (go == null)
			return;
		go.layer = layer;
		foreach (Transform child in go.transform)
			SetLayerRecursively(child.gameObject, layer);
	}

	// Every transform below this one at any depth, parents before their children; with includeSelf this one comes first.
	// The list is taken before the caller loops, so the caller may change the hierarchy meanwhile.
	public static List<Transform> AllSubTransforms(this Transform root, bool includeSelf)
	{
		var result = new List<Transform>();
		if (root == null)
			return result;
		if (includeSelf)
			result.Add(root);
		AddSubTransforms(root, result);
		return result;
	}

	static void AddSubTransforms(Transform parent, List<Transform> result)
	{
		foreach (Transform child in parent)
		{
			result.Add(child);
			AddSubTransforms(child, result);
		}
	}

	// The direct children, as a copy (see GameObjectUtils.GetChildren).
	public static List<Transform> GetChildren(this Transform parent)
	{
		return GameObjectUtils.GetChildren(parent);
	}

	public static void WriteFence(this BinaryWriter writer)
	{
		writer.WriteFence(DefaultFence);
	}

	public static void WriteFence(this BinaryWriter writer, byte[] fence)
	{
		writer.Write(fence);
	}

	public static void ReadFence(this BinaryReader reader)
	{
		reader.ReadFence(DefaultFence);
	}

	public static void ReadFence(this BinaryReader reader, byte[] fence)
	{
		byte[] read = reader.ReadBytes(fence.Length);
		if (read.Length != fence.Length)
			throw new EndOfStreamException("Fence expected at the end of the stream.");
		for (int i = 0; i < fence.Length; i++)
		{
			if (read[i] != fence[i])
				throw new InvalidDataException("Fence mismatch at position " + (reader.BaseStream.CanSeek ? (reader.BaseStream.Position - fence.Length).ToString() : "?") + ".");
		}
	}

	public static void WriteVector2(this BinaryWriter writer, Vector2 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
	}

	public static Vector2 ReadVector2(this BinaryReader reader)
	{
		float x = reader.ReadSingle();
		return new Vector2(x, reader.ReadSingle());
	}

	public static void WriteVector3(this BinaryWriter writer, Vector3 v)
	{
		writer.Write(v.x);
		writer.Write(v.y);
		writer.Write(v.z);
	}

	public static Vector3 ReadVector3(this BinaryReader reader)
	{
		float x = reader.ReadSingle();
		float y = reader.ReadSingle();
		return new Vector3(x, y, reader.ReadSingle());
	}

	// Int32 byte count, then the UTF-8 bytes (null is written as empty).
	public static void WriteUTF8String(this BinaryWriter writer, string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		writer.Write(bytes.Length);
		writer.Write(bytes);
	}

	public static string ReadUTF8String(this BinaryReader reader)
	{
		int length = reader.ReadInt32();
		if (length < 0)
			throw new InvalidDataException("Negative string length " + length + ".");
		byte[] bytes = reader.ReadBytes(length);
		if (bytes.Length != length)
			throw new EndOfStreamException();
		return Encoding.UTF8.GetString(bytes);
	}
}
