using IxleNor.Core.Plugins;

namespace IxleNor.Core.Sync;

/// <summary>
/// Data access for a plugin's sync state.
/// </summary>
public interface IPluginSyncStatusRepository
{
    /// <summary>
    /// Plugins eligible for the cloud check.
    /// </summary>
    Task<IReadOnlyList<Plugin>> GetPluginsAwaitingCloudCheckAsync(int limit);

    /// <summary>Sets a plugin's local sync-flag.</summary>
    Task SetPluginSyncStatusAsync(int pluginId, SyncStatus status);

    /// <summary>
    /// Records a plugin's cloud state.
    /// </summary>
    Task RecordCloudStateAsync(int pluginId, int? cloudPluginId, Guid syncGuid, CloudSyncState state);

    /// <summary>
    /// Resets every FailedUpload sync-flag back to NotChecked so those
    /// plugins get retried. Returns the number reset.
    /// </summary>
    Task<int> ResetFailedUploadsAsync();
}
