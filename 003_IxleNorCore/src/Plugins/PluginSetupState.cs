namespace IxleNor.Core.Plugins;

/// <summary>
/// State of an installed plugin's setup file.
/// </summary>
public enum PluginSetupState
{
    /// <summary>No setup file — plugin is not DAW-native.</summary>
    DoesNotExist,
    /// <summary>Unedited.</summary>
    FactoryDefaults,
    /// <summary>Edited in IxleNor.</summary>
    WrittenByIxleNor,
    /// <summary>Edited in the DAW.</summary>
    UserCustomised,
    /// <summary>File exists but cannot be read or parsed.</summary>
    Unreadable
}
