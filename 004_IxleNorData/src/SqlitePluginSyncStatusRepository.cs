using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Plugins;
using IxleNor.Core.Sync;

namespace IxleNor.Data;

/// <summary>
/// Each call opens its own short-lived context from the factory, so no tracked state is shared
/// between calls.
/// </summary>
public class SqlitePluginSyncStatusRepository : IPluginSyncStatusRepository
{
    private readonly IDbContextFactory<IxleNorDbContext> _dbFactory;

    public SqlitePluginSyncStatusRepository(IDbContextFactory<IxleNorDbContext> factory)
    {
        _dbFactory = factory;
    }

    /// <summary>
    /// Pending = cloud-upload candidate in a contributable format that did
    /// not fail scanning, is still Unclassified and is not already synced
    /// (SyncGuid still empty). Ordered by the plugin's own Id for a stable,
    /// resumable walk.
    /// </summary>
    public async Task<IReadOnlyList<Plugin>> GetPluginsAwaitingCloudCheckAsync(int limit)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();

        // Contributable formats only (CloudPluginUpload.ContributableFormats).
        var contributable = CloudPluginUpload.ContributableFormats;
        return await db.Plugins
            .Where(p => !p.ScanningFailed
                        && p.SyncStatus == SyncStatus.NotChecked
                        && contributable.Contains(p.Format)
                        && !db.PluginSyncStatuses.Any(s => s.PluginId == p.Id
                                                           && s.SyncGuid != Guid.Empty))
            .OrderBy(p => p.Id)
            .Take(limit)
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task SetPluginSyncStatusAsync(int pluginId, SyncStatus status)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        var p = await db.Plugins.FirstOrDefaultAsync(p => p.Id == pluginId);
        // An unknown pluginId is ignored silently; nothing is created or thrown.
        if (p != null)
        {
            p.SyncStatus = status;
            await db.SaveChangesAsync();
        }
    }

    public async Task RecordCloudStateAsync(int pluginId, int? cloudPluginId,
        Guid syncGuid, CloudSyncState state)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        var existing = await db.PluginSyncStatuses
            .FirstOrDefaultAsync(s => s.PluginId == pluginId);
        // At most one status row per plugin is assumed; a new one is created on first record, so
        // later calls update it in place.
        if (existing == null)
        {
            existing = new PluginSyncStatus { PluginId = pluginId };
            db.PluginSyncStatuses.Add(existing);
        }
        // A null cloudPluginId keeps any previously stored cloud id instead of clearing it;
        // SyncGuid, Status and timestamp are always overwritten.
        if (cloudPluginId is { } id)
            existing.CloudPluginId = id;
        existing.SyncGuid = syncGuid;
        existing.Status = state;
        existing.LastSyncedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Returns the number of rows moved back to Unclassified, which makes them eligible for the
    /// pending query again.
    /// </summary>
    public async Task<int> ResetFailedUploadsAsync()
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Direct UPDATE — no need to materialise the rows just to flip
        // a flag on each.
        return await db.Plugins
            .Where(p => p.SyncStatus == SyncStatus.FailedUpload)
            .ExecuteUpdateAsync(p => p.SetProperty(x => x.SyncStatus,
                                                   SyncStatus.NotChecked));
    }
}
