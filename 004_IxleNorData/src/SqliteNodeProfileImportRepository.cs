/*
 * Records which node profiles have been imported as profiles, each call through its own
 * short-lived context. SaveAsync writes the profile and its import link in one transaction. Only
 * after the commit does it raise the optional change notification, so listeners never see a
 * half-written import.
 */
namespace IxleNor.Data;

using Microsoft.EntityFrameworkCore;
using IxleNor.Core.NodeImport;
using IxleNor.Core.Plugins;

public class SqliteNodeProfileImportRepository : INodeProfileImportRepository
{
    private readonly IDbContextFactory<IxleNorDbContext> factory;

    private readonly LibraryChanges? changes;

    public SqliteNodeProfileImportRepository(
        IDbContextFactory<IxleNorDbContext> factory,
        LibraryChanges? changes = null)
    {
        this.factory = factory;
        this.changes = changes;
    }

    public async Task<IReadOnlySet<int>> GetImportedNodeProfileIdsAsync()
    {
        await using IxleNorDbContext db = await this.factory.CreateDbContextAsync();
        List<int> ids = await db.NodeProfileImports.AsNoTracking()
            .Select(i => i.NodeProfileId)
            .ToListAsync();
        // Duplicate node profile ids collapse into one entry in the set.
        return ids.ToHashSet();
    }

    public async Task SaveAsync(int nodeProfileId, NodeProfileConversion conversion)
    {
        await using IxleNorDbContext db = await this.factory.CreateDbContextAsync();
        await using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction
            = await db.Database.BeginTransactionAsync();

        var profile = conversion.Profile;
        if (conversion.ClaimsDefault)
        {
            // The default is per plugin: an import for one plugin must not clear
            // another plugin's default.
            foreach (var other in await db.Profiles
                .Where(p => p.PluginId == profile.PluginId).ToListAsync())
            {
                other.IsDefault = false;
            }
        }

        db.Profiles.Add(profile);
        // This first save generates profile.Id, which the import row below needs. If anything
        // throws before the commit, disposing the uncommitted transaction rolls back both inserts
        // and any cleared defaults.
        await db.SaveChangesAsync();

        db.NodeProfileImports.Add(new NodeProfileImport
        {
            NodeProfileId = nodeProfileId,
            ProfileId = profile.Id,
        });
        await db.SaveChangesAsync();

        await transaction.CommitAsync();
        // With no LibraryChanges supplied, nothing is notified.
        this.changes?.Raise();
    }
}
