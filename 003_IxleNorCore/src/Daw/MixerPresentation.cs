using IxleNor.Core.Plugins;

namespace IxleNor.Core.Daw;

/// <summary>Descriptor for one preset.</summary>
public class PresetInfo
{
    /// <summary>
    /// Position of the preset in the host's list.
    /// </summary>
    public int Index { get; set; }
    /// <summary>
    /// Display name; empty until set.
    /// </summary>
    public string Name { get; set; } = "";
}

/// <summary>One entry of a track's device chain: a plugin and the format it lives in.</summary>
/// <param name="Name">Plugin display name.</param>
/// <param name="Index">Slot in the chain.</param>
/// <param name="Format">The format that produced the entry.</param>
public record TrackDeviceItem(string Name, int Index, PluginFormat Format);
