namespace IxleNor.Core.Cloud;

/// <summary>
/// local cache of tier-1 ranked recommendations.
/// </summary>
public interface IRankedProfileRepository
{
    /// <summary>
    /// the given plugin's cached ranked recommendations, or null when not cached.
    /// </summary>
    Task<RankedProfile?> GetByPluginIdentifierAsync(string pluginIdentifier, CancellationToken ct = default);

    /// <summary>
    /// Inserts the profile or replaces the cached one for the same plugin.
    /// </summary>
    Task UpsertAsync(RankedProfile profile, CancellationToken ct = default);
}
