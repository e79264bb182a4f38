namespace IxleNor.PluginScanner;

/// <summary>A plugin found on disk and the version read from it, empty when none could be read.</summary>
public class PluginFile
{
    public string Path { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
}
