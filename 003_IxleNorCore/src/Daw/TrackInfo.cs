/*
 * Holds one track's descriptive data in plain settable properties, plus a constant name string for
 * tracks without a mixer channel.
 */
namespace IxleNor.Core.Daw;

/// <summary>Descriptor for one track.</summary>
public class TrackInfo
{
    public const string NoMixerChannelName = "No Audio Track";

    public int Index { get; set; }
    public string Name { get; set; } = "";
    public int NumberOfTracks { get; set; }
    public int Color { get; set; }
    public int NumberOfPlugins { get; set; }
}
