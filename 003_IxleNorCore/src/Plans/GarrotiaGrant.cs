using System.ComponentModel.DataAnnotations;

namespace IxleNor.Core.Plans;

/// <summary>
/// The last wall-clock observation accepted by the device, with its signature.
/// </summary>
public class GarrotiaGrant
{
    [Key]
    public int Id { get; set; }
    /// <summary>
    /// These are wall-clock observations in UTC, as the names say. Signature is the only field
    /// required to be set.
    /// </summary>
    public DateTime LastSeenUtc { get; set; }
    public DateTime LatestObservedUtc { get; set; }

    [Required]
    public string Signature { get; set; } = string.Empty;
}
