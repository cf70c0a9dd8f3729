// Store and Restore for IInfo objects (into a storage node or a binary block), string dictionaries and lists of IInfo under a named child.
using System;
using System.Collections.Generic;
using System.IO;

public static class InfoExtensions
{
	// For classes that implement IInfo explicitly.
	public static void Store(this IInfo info, IInfoStorage storage)
	{
		info.Store(storage);
	}

	public static void Restore(this IInfo info, IInfoStorage storage)
	{
		info.Restore(storage);
	}

	public static void Store<T>(this T info, BinaryWriter writer) where T : IInfo
	{
		var storage = new InfoStorage();
		info.Store(storage);
		storage.Write(writer);
	}

	// A null reader (a save from before the block existed) restores the defaults.
	public static void Restore<T>(this T info, BinaryReader reader) where T : IInfo
	{
		info.Restore(reader != null ? InfoStorage.Read(reader) : new InfoStorage());
	}

	public static void Store(this IDictionary<string, string> values, string name, IInfoStorage storage)
	{
		var child = storage.CreateChild(name);
		foreach (var pair in values)
			child.SetValue(pair.Key, pair.Value);
	}

	public static void Restore(this IDictionary<string, string> values, string name, IInfoStorage storage)
	{
		values.Clear();
		var child = storage.GetChild(name, true);
		if (child == null)
			return;
		foreach (string key in child.GetKeys())
			values[key] = child.GetString(key);
	}

	// Items go to children "0", "1", ... beside a "count" value.
	public static void Store<T>(this List<T> list, string name, IInfoStorage storage) where T : IInfo
	{
		var child = storage.CreateChild(name);
		child.SetValue("count", list.Count);
		for (int i = 0; i < list.Count; i++)
			list[i].Store(child.CreateChild(i.ToString()));
	}

	public static void Restore<T>(this List<T> list, string name, IInfoStorage storage, Func<T> create) where T : IInfo
	{
		list.Clear();
		var child = storage.GetChild(name, true);
		if (child == null)
			return;
		int count = child.GetInt32("count");
		for (int i = 0; i < count; i++)
		{
			T item = create();
			item.Restore(child.GetChild(i.ToString()));
			list.Add(item);
		}
	}
}
