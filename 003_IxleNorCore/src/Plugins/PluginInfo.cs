/*
 * Plain data for one plugin, flagging whether it is marked for scan and already in the local
 * database.
 */
namespace IxleNor.Core.Plugins;

public class PluginInfo
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string Vendor { get; set; }
    public string Path { get; set; }
    public bool MarkedForScan { get; set; }
    public bool InLocalDatabase { get; set; }
    public PluginFormat PluginFormat { get; set; }
}
