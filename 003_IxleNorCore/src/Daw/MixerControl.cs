namespace IxleNor.Core.Daw;

/// <summary>Value state of one mixer control (volume, pan, returns, main volume).</summary>
/// <param name="Name">Control name.</param>
/// <param name="Value">Current value in the control's own units.</param>
/// <param name="Min">Lower bound of the range.</param>
/// <param name="Max">Upper bound of the range.</param>
/// <param name="DisplayValue">Host-rendered string, e.g. "–2.60 dB"; empty if unknown.</param>
/// <param name="Enabled">False if the control is unavailable.</param>
public readonly record struct MixerControl(string Name, float Value, float Min, float Max, string DisplayValue, bool Enabled)
{
    /// <summary>
    /// Disabled placeholder with range 0 to 1, so scaling over it never divides by an empty range.
    /// </summary>
    public static MixerControl None { get; } = new("", 0f, 0f, 1f, "", false);
}
