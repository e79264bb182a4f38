using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Plugins;

/// <summary>
/// Writes the configuration files a plugin needs to work with this app, and tells their state.
/// </summary>
public interface IPluginSetupProvider
{
    string PluginName { get; }
    PluginMatch Match { get; }
    bool IsInstalled { get; }
    PluginSetupState Inspect();
    PluginSetupWriteResult Write(string appVersion, bool userConsented = false);
}
