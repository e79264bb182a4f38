/*
 * Holds one image's bytes for a plugin, linked by PluginId, with a sync status and an optional
 * blob name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using IxleNor.Core.Sync;

namespace IxleNor.Core.Plugins;

public class PluginImage
{
    [Key]
    public int Id { get; set; }

    public int PluginId { get; set; }
    
    /// <summary>
    /// JSON serialization leaves this out, so PluginId alone carries the link.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("PluginId")]
    public Plugin Plugin { get; set; }

    [Required]
    public byte[] ImageData { get; set; }
    
    public SyncStatus SyncStatus { get; set; }

    public string? BlobName { get; set; }
}
