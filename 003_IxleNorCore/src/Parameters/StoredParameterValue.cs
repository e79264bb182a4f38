using System.Globalization;

using Math = System.Math;

namespace IxleNor.Core.Parameters;

/// <summary>What a stored parameter is set to, in IxleNor's normalised domain.</summary>
public readonly record struct StoredParameterReading(string Display, float Normalized);

/// <summary>
/// Turns a parameter's stored default into IxleNor's normalised <c>0&#8211;1</c> domain.
/// </summary>
/// <remarks>
/// <para>
/// A blank default is <b>unspecified</b>, not zero: a plugin is entitled to omit it, so it must not be read as a
/// literal "0".
/// </para>
/// </remarks>
public static class StoredParameterValue
{
    /// <summary>The default as a normalised value, or <see langword="null"/> when the plugin records none.</summary>
    public static float? Normalized(Parameter parameter)
    {
        // Blank, missing or non-numeric defaults fail to parse and count as unspecified; parsing
        // is invariant so "0.5" reads the same in every culture.
        if (!float.TryParse(parameter.DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var native))
            return null;
        // Out-of-range stored defaults are pinned into 0–1, so 1.4 reads as 1.
        return Math.Clamp(native, 0f, 1f);
    }

    /// <summary>The default as the plugin itself shows it.</summary>
    public static string Display(Parameter parameter)
    {
        // An unspecified default shows as an empty string rather than as "0%".
        if (Normalized(parameter) is not { } normalized) return "";
        var labels = parameter.ValueStrings;
        if (labels is { Count: > 0 })
            return labels[StepIndex(normalized, labels.Count)];
        if (parameter.Boolean)
            return normalized >= 0.5f ? "On" : "Off";
        return string.Create(CultureInfo.InvariantCulture, $"{Math.Round(normalized * 100)}%");
    }

    /// <summary>The stepped position a normalised value selects, for a display that snaps to <paramref name="steps"/>.</summary>
    public static ushort StepPosition(float normalized, int steps) =>
        (ushort)StepIndex(normalized, steps);

    /// <summary>
    /// Snaps to the nearest of count evenly spaced steps: with 5 labels, 0.6 × 4 = 2.4 rounds to
    /// index 2. A count of 0 or 1 always yields 0.
    /// </summary>
    private static int StepIndex(float normalized, int count) =>
        count <= 1 ? 0 : (int)Math.Round(Math.Clamp(normalized, 0f, 1f) * (count - 1));
}
