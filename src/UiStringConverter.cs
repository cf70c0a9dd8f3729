/*
 * Formats numbers for display with en-US group separators and no decimals, and parses such text
 * back to int. For example, 1234567 becomes "1,234,567" and 1234.6f becomes "1,235".
 */
using System.Globalization;

public static class UiStringConverter
{
    static private CultureInfo cultureInfo;

	static UiStringConverter ()
    {
	    cultureInfo = new CultureInfo("en-US", false);
        cultureInfo = (CultureInfo)cultureInfo.Clone();
        // With zero decimal digits the "N" format prints no fractional part.
        cultureInfo.NumberFormat.NumberDecimalDigits = 0;
    }

    public static string ToString(int value)
    {
        return value.ToString("N", cultureInfo.NumberFormat);
    }

    public static string ToString(float value)
    {
        return value.ToString("N", cultureInfo.NumberFormat);
    }

    public static int FromStringInt(string value)
    {
        // decimal.Parse with this culture accepts group separators, so "1,234" gives 1234; the
        // cast truncates, so "12.7" gives 12; values outside the int range throw
        // OverflowException.
        return (int) decimal.Parse(value, cultureInfo);
    }
}
