// Typed reads from string-keyed dictionaries of loose values (save metadata, parsed JSON).
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Typed reads from a dictionary of loose object values. The Try methods report whether a usable
/// value was found, and the Get methods wrap them to return a default when nothing was found.
/// </summary>
public static class DictionaryStringObjectExtensions
{
	/// <summary>
	/// Returns false, with value null, when the dictionary, the key or the stored value is null, or
	/// when the key is absent.
	/// </summary>
	public static bool TryGetStringValue(this IDictionary<string, object> dict, string key, out string value)
	{
		object raw;
		if (dict != null && key != null && dict.TryGetValue(key, out raw) && raw != null)
		{
			// A value that is not a string is converted with the invariant culture, so 1.5 reads
			// as "1.5" whatever the device locale.
			value = raw as string ?? Convert.ToString(raw, CultureInfo.InvariantCulture);
			return true;
		}
		value = null;
		return false;
	}

	/// <summary>
	/// Never throws. Every failure returns false with value 0.
	/// </summary>
	public static bool TryGetIntValue(this IDictionary<string, object> dict, string key, out int value)
	{
		object raw;
		value = 0;
		if (dict == null || key == null || !dict.TryGetValue(key, out raw) || raw == null)
			return false;
		try
		{
			var text = raw as string;
			if (text != null)
				return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			// Boxed numbers go through Convert, which rounds doubles to the nearest even integer
			// (2.5 gives 2). Values that are out of range or cannot be converted throw, and the
			// catch turns that into false.
			value = Convert.ToInt32(raw, CultureInfo.InvariantCulture);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// The default is returned only when TryGetStringValue fails. A stored empty string comes back
	/// as it is.
	/// </summary>
	public static string GetStringValue(this IDictionary<string, object> dict, string key, string defaultValue = null)
	{
		string value;
		return dict.TryGetStringValue(key, out value) ? value : defaultValue;
	}

	public static int GetIntValue(this IDictionary<string, object> dict, string key, int defaultValue = 0)
	{
		int value;
		return dict.TryGetIntValue(key, out value) ? value : defaultValue;
	}
}
