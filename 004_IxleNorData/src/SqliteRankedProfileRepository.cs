using Microsoft.EntityFrameworkCore;
using System.Linq;
using IxleNor.Core.Cloud;

namespace IxleNor.Data;

/// <summary>
/// SQLite-backed ranked profile repository for offline-first storage.
/// Stores ranked profiles as a local cache of cloud data.
/// </summary>
public class SqliteRankedProfileRepository : IRankedProfileRepository
{
    private IDbContextFactory<IxleNorDbContext> _contextFactory;

    /// <summary>
    /// Initializes a new instance of SqliteRankedProfileRepository with the specified context factory.
    /// </summary>
    /// <param name="factory">Database context factory for creating isolated scoped instances.</param>
    public SqliteRankedProfileRepository(IDbContextFactory<IxleNorDbContext> factory)
    {
        _contextFactory = factory;
    }

    // --- IRankedProfileRepository ---

    /// <summary>
    /// Retrieves a ranked profile by its plugin identifier.
    /// Includes parameter pairs ordered by rank.
    /// </summary>
    public async Task<RankedProfile?> GetByPluginIdentifierAsync(string pluginIdentifier, CancellationToken ct = default)
    {
        // A fresh context per call keeps this repository free of shared change-tracking state; the
        // context is disposed before the result is returned, so the profile comes back detached.
        await using var db = await _contextFactory.CreateDbContextAsync(ct);
        return await db.RankedProfiles
            .Include(r => r.Pairs.OrderBy(p => p.Rank))
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.PluginIdentifier == pluginIdentifier, ct);
    }

    /// <summary>
    /// Upserts (inserts or updates) a ranked profile. Replaces all parameter pairs on update.
    /// </summary>
    public async Task UpsertAsync(RankedProfile profile, CancellationToken ct = default)
    {
        await using var db = await _contextFactory.CreateDbContextAsync(ct);
        // The lookup tracks the row and its pairs so the removals and edits below are saved
        // against it.
        var existing = await db.RankedProfiles
            .Include(r => r.Pairs)
            .FirstOrDefaultAsync(r => r.PluginIdentifier == profile.PluginIdentifier, ct);

        if (existing is null)
        {
            db.RankedProfiles.Add(profile);
        }
        else
        {
            existing.FetchedAt = profile.FetchedAt;
            // Old pairs are removed before the new ones are added; the unique index on
            // RankedProfileId and Rank would otherwise reject a new pair that reuses a rank still
            // held by an old row.
            db.RankedParameterPairs.RemoveRange(existing.Pairs);

            foreach (var pair in profile.Pairs)
            {
                // New pairs are pointed at the stored row's key, not the incoming profile's, which
                // is never attached on this path.
                pair.RankedProfileId = existing.Id;
                db.RankedParameterPairs.Add(pair);
            }
        }

        await db.SaveChangesAsync(ct);
    }
}
