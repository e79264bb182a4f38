using IxleNor.Core.FeatureGates;

namespace IxleNor.Core.Platform;

/// <summary>
/// The suffix a release channel puts in a database's name, kept in one place
/// so every component derives the same file name.
/// </summary>
public static class ChannelDatabaseName
{
    /// <summary>
    /// Example: For("plugins", ReleaseChannel.Staging) gives "plugins-stg.db"; any other channel
    /// gives "plugins.db".
    /// </summary>
    public static string For(string stem, ReleaseChannel channel) => channel switch
    {
        ReleaseChannel.Staging => $"{stem}-stg.db",
        ReleaseChannel.Debug => $"{stem}-debug.db",
        _ => $"{stem}.db",
    };
}
