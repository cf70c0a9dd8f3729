// The game's key/value vault: a tree of InfoStorage nodes that the save file carries (DataVaultBinaryStorage); the root holds the flat keys.
using System;

public static class DataVault
{
	const char PathSeparator = '/';

	public static InfoStorage Vault { get; internal set; }

	static DataVault()
	{
		Vault = new InfoStorage();
	}

	public static void SetValue<T>(string name, T value)
	{
		Vault.SetValue(name, value);
	}

	public static int GetInt32(string name, int defaultValue = 0)
	{
		return Vault.GetInt32(name, defaultValue);
	}

	public static bool GetBoolean(string name, bool defaultValue = false)
	{
		return Vault.GetBoolean(name, defaultValue);
	}

	public static string GetString(string name, string defaultValue = null)
	{
		return Vault.GetString(name, defaultValue);
	}

	public static DateTime GetDateTime(string name, DateTime defaultValue = default(DateTime))
	{
		return Vault.GetDateTime(name, defaultValue);
	}

	public static bool Contains(string name)
	{
		return Vault.Contains(name);
	}

	public static bool Remove(string name)
	{
		return Vault.Remove(name);
	}

	public static bool TryGetValue(string name, out string value)
	{
		return Vault.TryGetValue(name, out value);
	}

	public static void Clear()
	{
		Vault = new InfoStorage();
	}

	// Root values kept under a path key ("a/b/key", the flat form of the tree) move into child "a", its child "b", value "key".
	public static void ConvertToTree()
	{
		foreach (string key in Vault.GetKeys())
		{
			int last = key.LastIndexOf(PathSeparator);
			if (last < 0)
				continue;
			IInfoStorage node = Vault;
			foreach (string part in key.Substring(0, last).Split(PathSeparator))
				node = node.GetChild(part, true) ?? node.CreateChild(part);
			node.SetValue(key.Substring(last + 1), Vault.GetString(key));
			Vault.Remove(key);
		}
	}
}
