namespace IxleNor.Core.Profiles;

/// <summary>
/// Category of mapping layout that a DAW-native plugin exposes on the device.
/// </summary>
public enum MappingCategory
{
    /// <summary>
    /// Generic parameter bank.
    /// </summary>
    Standard = 0,

    /// <summary>
    /// Track mixer strip.
    /// </summary>
    ChannelStrip = 1,

    /// <summary>
    /// Effect plugins with left/right pair semantics.
    /// </summary>
    StereoEffect = 2
}
