namespace IxleNor.Core.Controllers;

/// <summary>
/// Explicit raw MIDI CC <-> normalized 0.0-1.0 conversions. Raw CC values are in <c>0..127</c>.
/// </summary>
public static class CcValue
{
    /// <summary>Maximum raw MIDI CC value.</summary>
    public const int Max = 127;

    /// <summary>Convert a raw CC value (0..127) to a normalized 0.0-1.0 double.</summary>
    public static double ToNormalized(byte value) => Math.Min((int)value, Max) / (double)Max;

    /// <summary>Convert a normalized 0.0-1.0 double to a raw CC value, clamped to 0..127.</summary>
    public static byte FromNormalized(double normalized)
    {
        // NaN would pass through Clamp unchanged, so it maps to 0 here.
        if (double.IsNaN(normalized)) return 0;
        var clamped = Math.Clamp(normalized, 0d, 1d);
        // Math.Round uses banker's rounding, so exact .5 midpoints go to the even value.
        return (byte)Math.Round(clamped * Max);
    }
}
