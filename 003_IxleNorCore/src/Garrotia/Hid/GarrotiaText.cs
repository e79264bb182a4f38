using System;
using System.Globalization;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// The limits a label or value is truncated to, in the charset the dial accepts:
/// ASCII only, 0x20 through 0x7E.
/// </summary>
public static partial class GarrotiaText
{
    /// <summary>Maximum chars of a parameter name that the screen will draw in full.</summary>
    public const int MaxParameterNameLength = 13;

    /// <summary>Maximum chars of a preformatted value that the screen will draw in full.</summary>
    public const int MaxValueStringLength = 10;

    /// <summary>Maximum chars of a page info string that the screen will draw in full.</summary>
    public const int MaxInfoStringLength = 17;

    /// <summary>Maximum chars of a transient message that the screen will draw in full.</summary>
    public const int MaxMessageStringLength = 64;

    public const int MaxValueDecimals = 3;

    /// <summary>
    /// Trims a numeric string to at most maxDecimals places, so 1.23456 becomes 1.235 and 2.50000
    /// becomes 2.5.
    /// </summary>
    public static string CapDecimals(string value, int maxDecimals = MaxValueDecimals)
    {
	    if (string.IsNullOrEmpty(value))
		    return value;
	    var tv = value.Trim();
	    int dot = tv.IndexOf('.');
	    // The original string, untrimmed, is returned whenever nothing needs changing.
	    if (dot < 0 || tv.Length - dot - 1 <= maxDecimals)
		    return value;  // no dot, or already short enough - leave untouched

	    if (!double.TryParse(tv, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
		    return value;  // not numeric, leave untouched

	    // The '#' placeholders drop trailing zeros, and the invariant culture keeps '.' as the
	    // separator whatever the host locale.
	    return d.ToString("0." + new string('#', maxDecimals), CultureInfo.InvariantCulture);
    }

    /// <summary>Per knob value string key, <c>16</c> through <c>27</c>.</summary>
    public static StringType ValueKey(int knob) => (StringType)(16 + knob);

    /// <summary>Per knob parameter label key, <c>32</c> through <c>43</c>.</summary>
    public static StringType LabelKey(int knob) => (StringType)(32 + knob);

    /// <summary>Per soft button label key, <c>48</c> through <c>59</c>.</summary>
    public static StringType ButtonKey(int button) => (StringType)(48 + button);

    /// <summary>
    /// Keeps only ASCII 0x20 through 0x7E and cuts to <paramref name="maxLength"/> characters.
    /// </summary>
    public static string Sanitize(string input, int maxLength)
    {
        // Zero or negative limits give an empty string instead of a Substring error.
        if (maxLength <= 0)
            return string.Empty;

        // Filtering runs before the length cut, so dropped characters never use up the allowed
        // length.
        string kept = EnforceAscii(input);
        return kept.Length <= maxLength ? kept : kept.Substring(0, maxLength);
    }

    /// <summary>Drops every character outside 0x20 through 0x7E.</summary>
    public static string EnforceAscii(string input)
        => string.Concat(input.Where(static c => c is >= ' ' and <= '~'));
}
