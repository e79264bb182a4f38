/*
 * Maps free-form format and type text to PluginFormat and PluginType by case-insensitive substring
 * tests under the current culture, falling back to Unknown or Effect for null or unmatched input.
 */
using System;
using IxleNor.Core.Plugins;

namespace IxleNor.Core.Utilities;

public static class EnumParser
{
    public static PluginFormat ParseFormatFromString(string formatString)
    {
        if (formatString is null) return PluginFormat.Unknown;

        // Tested before Au, so text containing both, such as "vst3 au", resolves to Vst3.
        if (formatString.Contains("vst3", StringComparison.CurrentCultureIgnoreCase))
        {
            return PluginFormat.Vst3;
        }

        if (formatString.Contains("au", StringComparison.CurrentCultureIgnoreCase) || formatString.Contains("component", StringComparison.CurrentCultureIgnoreCase))
        {
            return PluginFormat.Au;
        }

        return PluginFormat.Unknown;
    }

    public static PluginType ParseTypeFromString(string typeString)
    {
        if (typeString is null) return PluginType.Effect;

        // Any text lacking "instrument", including empty text, counts as an effect.
        if (typeString.Contains("instrument", StringComparison.CurrentCultureIgnoreCase))
        {
            return PluginType.Instrument;
        }

        return PluginType.Effect;
    }
}
