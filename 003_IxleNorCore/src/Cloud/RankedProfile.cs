using System.ComponentModel.DataAnnotations;

namespace IxleNor.Core.Cloud;

/// <summary>
/// the cached tier-1 ranked profile, keyed by plugin.
/// </summary>
public class RankedProfile
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// This key is what the repository looks up by.
    /// </summary>
    [Required]
    public string PluginIdentifier { get; set; } = string.Empty;

    public ICollection<RankedParameterPair> Pairs { get; set; } = new List<RankedParameterPair>();

    /// <summary>
    /// The default value is set when the object is constructed, so a loaded row keeps its stored
    /// time.
    /// </summary>
    [Required]
    public DateTime FetchedAt { get; set; } = DateTime.UtcNow;
}
