namespace IxleNor.Core.Daw.LogicPro;

/// <summary>
/// What happened when we asked Logic to forget an internal plugin's cache entry.
/// </summary>
public enum LogicCacheEditOutcome
{
    /// <summary>No entry for this plugin → nothing to remove.</summary>
    NothingToRemove,
    /// <summary>The entry was removed.</summary>
    Removed,
    /// <summary>The cache recognised the plugin in no known layout.</summary>
    Unrecognised,
}
