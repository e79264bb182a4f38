/*
 * Database row recording one local plugin's cloud sync: the matching cloud plugin id, its sync
 * state, and when it was last synced.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IxleNor.Core.Plugins;

namespace IxleNor.Core.Sync;

public class PluginSyncStatus
{
    [Key]
    public int Id { get; set; }

    public int PluginId { get; set; }

    /// <summary>
    /// The annotation binds this navigation to PluginId, so loading it resolves that integer key to
    /// the local Plugin row.
    /// </summary>
    [ForeignKey("PluginId")]
    public Plugin? Plugin { get; set; }

    public int CloudPluginId { get; set; }

    public CloudSyncState Status { get; set; }

    public DateTime LastSyncedAt { get; set; }

    /// <summary>
    /// Cloud's response guid, mirrored read-only.
    /// </summary>
    [Column("Guid")]
    public Guid SyncGuid { get; set; }
}
