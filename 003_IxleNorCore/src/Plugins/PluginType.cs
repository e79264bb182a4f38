/*
 * Effect or instrument, numbered from 1, so zero names no member.
 */
namespace IxleNor.Core.Plugins;

public enum PluginType
{
    Effect = 1,
    Instrument = 2
}
