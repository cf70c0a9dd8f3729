// Culture-invariant conversions between values and the strings of configs, saves and server replies.
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Every conversion uses the invariant culture, so "1.5" reads the same under any device locale,
/// and written numbers always use '.'.
/// </summary>
public static class StringConverter
{
	static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
	static readonly string[] ServerDateFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };

	// Dates are written in the round-trip form, which ToDateTime reads back with their kind.
	public static string ToString(object value)
	{
		if (value == null)
			return string.Empty;
		if (value is DateTime)
			return ((DateTime)value).ToString("o", Invariant);
		var formattable = value as IFormattable;
		// A null format gives the general form in the invariant culture. For example, 1.5f becomes
		// "1.5" even where the local decimal mark is a comma.
		return formattable != null ? formattable.ToString(null, Invariant) : value.ToString();
	}

	public static int ToInt32(string text)
	{
		// Whitespace around the number is allowed. A null text, bad digits or overflow throw here,
		// while TryToInt32 returns its default for all of these.
		return int.Parse(text.Trim(), NumberStyles.Integer, Invariant);
	}

	public static int TryToInt32(this string text, int defaultValue = 0)
	{
		int value;
		return text != null && int.TryParse(text.Trim(), NumberStyles.Integer, Invariant, out value) ? value : defaultValue;
	}

	/// <summary>
	/// "True" or "false" in any case parse as booleans, and any integer parses as well: "0" is
	/// false, "2" and "-1" are true. Text such as "yes" gives the default.
	/// </summary>
	public static bool TryToBoolean(this string text, bool defaultValue = false)
	{
		if (string.IsNullOrEmpty(text))
			return defaultValue;
		text = text.Trim();
		bool value;
		if (bool.TryParse(text, out value))
			return value;
		int number;
		if (int.TryParse(text, NumberStyles.Integer, Invariant, out number))
			return number != 0;
		return defaultValue;
	}

	public static bool IsFloat(string text)
	{
		float value;
		// NumberStyles.Float accepts a sign, a decimal point and an exponent such as "1e3", but no
		// thousands separators.
		return text != null && float.TryParse(text.Trim(), NumberStyles.Float, Invariant, out value);
	}

	public static float ToFloat(string text)
	{
		return float.Parse(text.Trim(), NumberStyles.Float, Invariant);
	}

	public static T ToEnum<T>(string text) where T : struct
	{
		// Names are matched without regard to case, and an unknown name throws. A numeric string
		// of an undefined value is accepted by Enum.Parse, whereas TryToEnum rejects undefined
		// names through StringUtils.
		return (T)Enum.Parse(typeof(T), text.Trim(), true);
	}

	public static T TryToEnum<T>(this string text, T defaultValue) where T : struct
	{
		return StringUtils.ParseEnumOrDefault(text, defaultValue);
	}

	public static string EnumToString<T>(T value) where T : struct
	{
		return value.ToString();
	}

	public static DateTime ToDateTime(this string text)
	{
		return DateTime.Parse(text.Trim(), Invariant, DateTimeStyles.RoundtripKind);
	}

	// Server dates are "yyyy-MM-dd HH:mm:ss" in server time; callers shift them to UTC themselves.
	public static DateTime ServerDateFromString(string text)
	{
		DateTime value;
		// The exact formats are tried in array order and keep DateTimeKind.Unspecified. Text
		// matching none of them falls back to the general DateTime.Parse, which throws on text it
		// cannot read.
		if (DateTime.TryParseExact(text.Trim(), ServerDateFormats, Invariant, DateTimeStyles.None, out value))
			return value;
		return DateTime.Parse(text.Trim(), Invariant);
	}

	// "x,y" (also "x;y", "x|y", "(x, y)" and "x y").
	public static Vector2 ToVector2(string text)
	{
		// The parentheses are trimmed before splitting, and empty pieces are dropped. So "(1.5,
		// 2)" gives ["1.5", "2"], while "1,2,3" gives three pieces and throws.
		string[] parts = text.Trim().Trim('(', ')').Split(new[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 2)
			throw new FormatException("'" + text + "' is not a Vector2.");
		return new Vector2(ToFloat(parts[0]), ToFloat(parts[1]));
	}
}
