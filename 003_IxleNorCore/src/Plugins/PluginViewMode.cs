/*
 * Layouts for showing plugins: list, compact or big.
 */
namespace IxleNor.Core.Plugins;

public enum PluginViewMode
{
    List,
    Compact,
    Big
}
