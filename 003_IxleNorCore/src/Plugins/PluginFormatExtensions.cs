namespace IxleNor.Core.Plugins;

/// <summary>
/// Format-derived facts about a <see cref="PluginFormat"/>, in particular the
/// DAW-native references that have no plugin file of their own.
/// </summary>
public static class PluginFormatExtensions
{
    /// <summary>
    /// The category a DAW-native reference takes when a user adds it to
    /// their inventory.
    /// </summary>
    public const string DawNativeCategory = "Uncategorized";

    /// <summary>The text used for an unknown value.</summary>
    public const string Unknown = "Unknown";

    /// <summary>
    /// True only for the four DAW-supplied formats; every other format, including any added later,
    /// reads as a real plugin file unless it is listed here.
    /// </summary>
    public static bool IsDawNative(this PluginFormat format) =>
        format is
            PluginFormat.AbletonInternal or
            PluginFormat.LogicProInternal or
            PluginFormat.CubaseInternal or
            PluginFormat.BitwigInternal;

    /// <summary>
    /// The path a DAW-native reference is keyed under. There is no VST3 or AU
    /// file to stand in for these — the DAW supplies them — so each gets a
    /// sentinel. <paramref name="format"/> must answer <see cref="IsDawNative"/>;
    /// other formats get an empty string and keep <see cref="PluginInfo.Path"/>.
    /// </summary>
    public static string DawNativePath(this PluginFormat format) =>
        format switch
        {
            PluginFormat.AbletonInternal => "Ableton internal",
            PluginFormat.LogicProInternal => "Logic Pro internal",
            PluginFormat.CubaseInternal => "Cubase internal",
            PluginFormat.BitwigInternal => "Bitwig internal",
            _ => "",
        };

    /// <summary>
    /// The vendor for a DAW-native reference; an empty string for any other
    /// format.
    /// </summary>
    public static string DawNativeVendor(this PluginFormat format) =>
        format switch
        {
            PluginFormat.AbletonInternal => "Ableton",
            PluginFormat.LogicProInternal => "LogicPro",
            PluginFormat.CubaseInternal => "Steinberg Media Technologies",
            PluginFormat.BitwigInternal => "Bitwig",
            _ => "",
        };
}
