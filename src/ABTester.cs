// A/B tests: the group ("a", "b", ...) the player is in for each test. A setting wins (the environment
// variable AB_<TEST>, e.g. AB_PRICE=b); else the server profile's "ab" value (0 is "a", 1 is "b", ...); else "a".
using System;
using System.Collections;
using System.Collections.Generic;
using ALNOMEX;

public static class ABTester
{
	const string SETTING_PREFIX = "AB_";

	static Dictionary<string, string> settings;

	public static void Initialize()
	{
		settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
		{
			string name = variable.Key.ToString();
			string value = variable.Value as string;
			if (name.StartsWith(SETTING_PREFIX, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(value))
			{
				settings[name.Substring(SETTING_PREFIX.Length)] = value.Trim().ToLowerInvariant();
				Log.Write("ABTester", "{0} = {1} (setting)", name.Substring(SETTING_PREFIX.Length), value);
			}
		}
	}

	public static string GetValue(string test)
	{
		if (settings == null)
		{
			Initialize();
		}
		string value;
		if (settings.TryGetValue(test, out value))
		{
			return value;
		}
		int group = UserProfile.GetABParameter(test);
		return group > 0 && group < 26 ? ((char)('a' + group)).ToString() : "a";
	}
}
