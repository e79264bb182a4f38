namespace IxleNor.Core.Garrotia;

/// <summary>
/// The mixer skin's palette and anything else that borrows its look.
/// </summary>
public static class MixerPalette
{
	/// <summary>The mixer's primary ring colour.</summary>
	const uint Primary = 0x375093;

	/// <summary>
	/// <see cref="Primary"/> with its secondary ring derived at the same hue.
	/// </summary>
	public static readonly AccentPalette Default = HuePalette.FromPrimary(Primary);
}
