using IxleNor.Core.Garrotia;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// How vivid a <see cref="HuePalette"/> ring is. The hue is supplied separately.
/// </summary>
/// <param name="PrimaryLightness">Oklab lightness OF the primary ring.</param>
/// <param name="PrimaryChroma">Oklab chroma OF the primary ring.</param>
/// <param name="SecondaryLightness">Oklab lightness OF the secondary ring.</param>
/// <param name="SecondaryChroma">Oklab chroma OF the secondary ring.</param>
public readonly record struct PaletteTone(
	double PrimaryLightness,
	double PrimaryChroma,
	double SecondaryLightness,
	double SecondaryChroma)
{
	/// <summary>The mixer default: (0.70, 0.17) over (0.34, 0.10).</summary>
	public static readonly PaletteTone Vivid = new(0.70, 0.17, 0.34, 0.10);

	/// <summary>Same lightness, chroma scaled down.</summary>
	public static readonly PaletteTone Muted = new(0.70, 0.04, 0.34, 0.026);
}

/// <summary>
/// Derives a ring pair for an arbitrary hue by keeping hue and lightness
/// constant and using the tone's chroma, reduced only where sRGB cannot hold it.
/// </summary>
public static class HuePalette
{
	// the dim half of a breath
	const double SecondaryLightness = 0.34;

	// dim ring chroma = this fraction of the primary ring chroma
	const double SecondaryChromaScale = 0.60;

	/// <summary>
	/// Builds a palette at <paramref name="hue"/> using <paramref name="tone"/>.
	/// </summary>
	public static AccentPalette From(double hue, PaletteTone tone) =>
		new(
			Primary: Oklab.ToRgb(tone.PrimaryLightness, tone.PrimaryChroma, hue),
			Secondary: Oklab.ToRgb(tone.SecondaryLightness, tone.SecondaryChroma, hue));

	/// <summary>
	/// Keeps <paramref name="primaryRgb"/> as the primary ring and derives the secondary
	/// at the same hue: dim chroma = primary chroma * 0.6 at dim L 0.34.
	/// </summary>
	public static AccentPalette FromPrimary(uint primaryRgb)
	{
		// Chroma and hue are read back from the primary colour, so the secondary ring keeps the
		// primary's hue even when the primary was itself gamut reduced.
		Oklab.Lab lab = Oklab.From(primaryRgb);
		// Only the secondary is recomputed. The primary goes out exactly as passed, so a hand
		// picked colour is never shifted by rounding.
		return new AccentPalette(
			primaryRgb,
			Oklab.ToRgb(SecondaryLightness, lab.Chroma * SecondaryChromaScale, lab.Hue));
	}
}
