// Enum parsing from config and server strings (names are matched without regard to case).
using System;

public static class StringUtils
{
	public static bool TryParseEnum<T>(string text, out T value) where T : struct
	{
		value = default(T);
		if (string.IsNullOrEmpty(text))
			return false;
		// An undefined value passes only when the text is a plain number: "5" for an enum without
		// 5 gives true and 5. A name list such as "A, B" parses as a combination that is not
		// defined, so it fails.
		return Enum.TryParse(text.Trim(), true, out value) && (Enum.IsDefined(typeof(T), value) || IsNumber(text));
	}

	public static T ParseEnum<T>(string text) where T : struct
	{
		T value;
		if (!TryParseEnum(text, out value))
			throw new ArgumentException("'" + text + "' is not a value of " + typeof(T).Name + ".");
		return value;
	}

	public static T ParseEnumOrDefault<T>(string text, T defaultValue) where T : struct
	{
		T value;
		return TryParseEnum(text, out value) ? value : defaultValue;
	}

	static bool IsNumber(string text)
	{
		long n;
		return long.TryParse(text.Trim(), out n);
	}
}
