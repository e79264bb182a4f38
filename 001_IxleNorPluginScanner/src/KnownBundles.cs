namespace IxleNor.PluginScanner;

/// <summary>
/// Plugin files known to be bundles (one file holding many plugins), told by the start of their
/// file name. They are scanned first, since they take the longest.
/// </summary>
public static class KnownBundles
{
    public static IEnumerable<string> FileNamePrefixes { get; } = ["WaveShell"];

    public static bool IsKnownBundle(string path)
    {
        string fileName = Path.GetFileName(path.TrimEnd('/', '\\'));
        return FileNamePrefixes.Any(prefix => fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }
}
