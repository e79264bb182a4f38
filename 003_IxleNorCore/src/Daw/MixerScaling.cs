namespace IxleNor.Core.Daw;

/// <summary>
/// Converts between a mixer control's value and a stepped-knob position. Surfaces that
/// drive a control a discrete number of steps at a time share the conversion here
/// rather than re-deriving it.
/// </summary>
public static class MixerScaling
{
    /// <summary>Maps a control's value to a stepped position in [0, steps-1].</summary>
    public static ushort ToStepped(MixerControl control, int steps)
    {
        // Example: a range of -60 to 6 with value -27 normalizes to 0.5, which with 11 steps gives
        // position 5.
        float range = control.Max - control.Min;
        // An empty or inverted range maps every value to position 0; values outside the range are
        // clamped to the ends.
        float normalized = range > 0 ? Math.Clamp((control.Value - control.Min) / range, 0f, 1f) : 0f;
        return (ushort)Math.Round(normalized * Divisor(steps));
    }

    /// <summary>Maps a stepped position back to a value within the control's range.</summary>
    public static float FromStepped(MixerControl control, int stepped, int steps)
    {
        // Positions past steps-1 or below 0 clamp to Max or Min rather than extrapolating.
        float normalized = Math.Clamp(stepped / (float)Divisor(steps), 0f, 1f);
        return control.Min + normalized * (control.Max - control.Min);
    }

    /// <summary>
    /// The divisor both directions agree on. At least 1, so a caller asking for fewer than
    /// two steps doesn't divide by zero.
    /// </summary>
    private static int Divisor(int steps) => Math.Max(1, steps - 1);
}
