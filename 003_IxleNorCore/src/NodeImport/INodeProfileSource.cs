/*
 * Reads node user profiles, cancellable through the optional token.
 */
namespace IxleNor.Core.NodeImport;

public interface INodeProfileSource
{
    Task<IReadOnlyList<NodeUserProfile>> ReadUserProfilesAsync(CancellationToken ct = default);
}
