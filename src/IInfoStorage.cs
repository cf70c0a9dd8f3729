// A node of the game's hierarchical key/value store: typed values kept as invariant strings, plus named child nodes.
using System;
using System.Collections.Generic;

public interface IInfoStorage
{
	IInfoStorage GetChild(string name, bool nullIfMissing = false);
	IInfoStorage CreateChild(string name);

	void SetValue<T>(string name, T value);
	void SetNotDefaultValue<T>(string name, T value);

	int GetInt32(string name, int defaultValue = 0);
	bool GetBoolean(string name, bool defaultValue = false);
	float GetFloat(string name, float defaultValue = 0f);
	string GetString(string name, string defaultValue = null);
	DateTime GetDateTime(string name, DateTime defaultValue = default(DateTime));

	bool Contains(string name);
	bool Remove(string name);
	bool TryGetValue(string name, out string value);
	ICollection<string> GetKeys();
}
