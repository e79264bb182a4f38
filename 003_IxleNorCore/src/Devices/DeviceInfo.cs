using IxleNor.Core.Plugins;

namespace IxleNor.Core.Devices;

/// <summary>
///     Contains information about the current device on the track
/// </summary>
public class DeviceInfo
{
    /// <summary>
    ///     Answered switch index. -1 no switch, 0-7 switch
    /// </summary>
    public int AnsweredSwitchIndex { get; set; } = -1;

    /// <summary>
    ///     The plugin name
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    ///     The plugin vendor
    /// </summary>
    public string? Vendor { get; set; }

    /// <summary>
    ///     The plugin version
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    ///     The number of parameters the device has.
    /// </summary>
    public int NumParameters { get; set; }

    /// <summary>
    ///     The index of the track where the device is
    /// </summary>
    public int TrackIndex { get; set; }

    /// <summary>
    ///     The index of the plugin on the track
    /// </summary>
    public int PluginIndex { get; set; }

    /// <summary>
    ///     The plugin type.
    /// </summary>
    public PluginFormat Format { get; set; }

    /// <summary>
    ///     The total number of plugins on the track
    /// </summary>
    public int NumPlugins { get; set; }

    /// <summary>
    ///     Creates a key for caching based on the device information.
    /// </summary>
    /// <returns>
    ///     A unique key for the current device.
    /// </returns>
    public string ToCacheKey()
    {
        // The key joins the fields with underscores, and null names become empty text. Two devices
        // differing only in track or slot position still get distinct keys. NumParameters and
        // NumPlugins are left out, so the key survives parameter-count changes. A name containing
        // an underscore can collide with another field split.
        return $"{Name}_{Vendor}_{Version}_{Format.ToString()}_{TrackIndex}_{PluginIndex}";
    }
}
