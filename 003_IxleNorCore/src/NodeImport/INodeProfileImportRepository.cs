/*
 * Records which node profile ids were imported and saves each conversion.
 */
namespace IxleNor.Core.NodeImport;

public interface INodeProfileImportRepository
{
    Task<IReadOnlySet<int>> GetImportedNodeProfileIdsAsync();
    Task SaveAsync(int nodeProfileId, NodeProfileConversion conversion);
}
