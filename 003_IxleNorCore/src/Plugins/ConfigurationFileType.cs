namespace IxleNor.Core.Plugins;

// What a ConfigurationFile actually carries.
public enum ConfigurationFileType
{
    // The remote script from the .appc zip.
    AbletonLiveAppc,

    // The remote scripts marker file.
    AbletonRemoteScriptsFile,

    // A plugin setup file.
    PluginSetup
}
