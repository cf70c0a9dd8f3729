// The IInfoStorage node: values in a string dictionary (which may be the caller's own), children by name, and its binary form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// A tree of string values. Each node keeps values by name and child nodes by name. Typed getters
/// parse the text and fall back to the given default when a value is missing or cannot be parsed.
/// Write and Read store a node and all its children depth-first in a binary stream, in the same
/// order.
/// </summary>
public class InfoStorage : IInfoStorage
{
	/// <summary>
	/// May be a dictionary handed in by the caller. In that case every SetValue and Remove also
	/// changes the caller's dictionary.
	/// </summary>
	readonly Dictionary<string, string> mValues;
	readonly Dictionary<string, InfoStorage> mChildren = new Dictionary<string, InfoStorage>();

	public InfoStorage() : this(new Dictionary<string, string>())
	{
	}

	public InfoStorage(Dictionary<string, string> values)
	{
		if (values == null)
			throw new ArgumentNullException("values");
		mValues = values;
	}

	public IInfoStorage GetChild(string name, bool nullIfMissing = false)
	{
		InfoStorage child;
		// A missing child gives null when nullIfMissing is set, and throws otherwise.
		if (mChildren.TryGetValue(name, out child) || nullIfMissing)
			return child;
		throw new KeyNotFoundException("No child storage '" + name + "'.");
	}

	// A new, empty child takes the place of any child of that name.
	public IInfoStorage CreateChild(string name)
	{
		var child = new InfoStorage();
		mChildren[name] = child;
		return child;
	}

	public bool RemoveChild(string name)
	{
		return mChildren.Remove(name);
	}

	public void SetValue<T>(string name, T value)
	{
		// Every type is stored as the text StringConverter makes of it.
		mValues[name] = StringConverter.ToString(value);
	}

	// A value equal to its type's default is not kept; the getters' defaults give it back.
	public void SetNotDefaultValue<T>(string name, T value)
	{
		// SetNotDefaultValue("x", 0) removes "x", and GetInt32("x") then gives 0 again through its
		// default.
		if (EqualityComparer<T>.Default.Equals(value, default(T)))
			mValues.Remove(name);
		else
			SetValue(name, value);
	}

	public int GetInt32(string name, int defaultValue = 0)
	{
		string text;
		// Text that does not parse falls back to defaultValue through TryToInt32.
		return mValues.TryGetValue(name, out text) ? text.TryToInt32(defaultValue) : defaultValue;
	}

	public bool GetBoolean(string name, bool defaultValue = false)
	{
		string text;
		return mValues.TryGetValue(name, out text) ? text.TryToBoolean(defaultValue) : defaultValue;
	}

	public float GetFloat(string name, float defaultValue = 0f)
	{
		string text;
		// Returns the default unless StringConverter accepts the text as a float.
		return mValues.TryGetValue(name, out text) && StringConverter.IsFloat(text) ? StringConverter.ToFloat(text) : defaultValue;
	}

	public string GetString(string name, string defaultValue = null)
	{
		string text;
		return mValues.TryGetValue(name, out text) ? text : defaultValue;
	}

	public DateTime GetDateTime(string name, DateTime defaultValue = default(DateTime))
	{
		string text;
		DateTime value;
		// Parsed with the invariant culture and RoundtripKind, so an ISO text ending in "Z" comes
		// back as a UTC DateTime.
		if (mValues.TryGetValue(name, out text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
			return value;
		return defaultValue;
	}

	public bool Contains(string name)
	{
		// Checks value names and child names alike, while Remove deletes values only.
		return mValues.ContainsKey(name) || mChildren.ContainsKey(name);
	}

	public bool Remove(string name)
	{
		return mValues.Remove(name);
	}

	public bool TryGetValue(string name, out string value)
	{
		return mValues.TryGetValue(name, out value);
	}

	// A copy, so callers may remove keys while they walk it.
	public ICollection<string> GetKeys()
	{
		return new List<string>(mValues.Keys);
	}

	/// <summary>
	/// The layout is the value count, then each key and value, then the child count, then each
	/// child's name followed by its whole subtree. Read relies on exactly this order.
	/// </summary>
	public void Write(BinaryWriter writer)
	{
		writer.Write(mValues.Count);
		foreach (var pair in mValues)
		{
			writer.Write(pair.Key);
			writer.Write(pair.Value);
		}
		writer.Write(mChildren.Count);
		foreach (var pair in mChildren)
		{
			writer.Write(pair.Key);
			pair.Value.Write(writer);
		}
	}

	/// <summary>
	/// Mirrors Write. Always builds a fresh dictionary, and a repeated name keeps its last entry.
	/// </summary>
	public static InfoStorage Read(BinaryReader reader)
	{
		var storage = new InfoStorage();
		for (int count = reader.ReadInt32(); count > 0; count--)
		{
			string name = reader.ReadString();
			storage.mValues[name] = reader.ReadString();
		}
		for (int count = reader.ReadInt32(); count > 0; count--)
		{
			string name = reader.ReadString();
			storage.mChildren[name] = Read(reader);
		}
		return storage;
	}
}
