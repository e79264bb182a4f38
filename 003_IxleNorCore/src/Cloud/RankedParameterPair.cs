using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace IxleNor.Core.Cloud;

/// <summary>
/// one recommended knob+button pairing on a ranked profile: plugin-local
/// parameter ids, the pair's rank (1 = best), and an optional button.
/// </summary>
public class RankedParameterPair
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Foreign key to the owning profile; it is serialized, while the navigation below is skipped
    /// with JsonIgnore so it does not cycle back to the parent.
    /// </summary>
    public int RankedProfileId { get; set; }

    [JsonIgnore]
    [ForeignKey(nameof(RankedProfileId))]
    public RankedProfile RankedProfile { get; set; } = null!;

    [Required]
    public string KnobParameterUniqueId { get; set; } = string.Empty;

    /// <summary>
    /// A lower number means a stronger recommendation, with 1 as the best.
    /// </summary>
    public int Rank { get; set; }

    /// <summary>optional: pairs the recommendation with a specific button.</summary>
    public string? ButtonParameterUniqueId { get; set; }
}
