using IxleNor.Core.Cloud;

namespace IxleNor.Runtime.Cloud;

/// <summary>
/// Cloud access to ranked profiles keyed by plugin identifier.
/// </summary>
public interface ICloudProfileService
{
    Task<RankedProfile?> FetchAsync(string pluginIdentifier, CancellationToken ct = default);
    Task UpsertAsync(RankedProfile profile, CancellationToken ct = default);
}
