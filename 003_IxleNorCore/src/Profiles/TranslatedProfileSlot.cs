/*
 * Entity for one slot row of a TranslatedProfile, mapping an absolute slot index to a parameter
 * id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace IxleNor.Core.Profiles;

public class TranslatedProfileSlot
{
    [Key] public int Id { get; set; }

    public int TranslatedProfileId { get; set; }

    /// <summary>
    /// JsonIgnore keeps the parent out of JSON, so serializing a profile's Slots does not loop
    /// back.
    /// </summary>
    [JsonIgnore]
    [ForeignKey(nameof(TranslatedProfileId))]
    public TranslatedProfile? TranslatedProfile { get; set; }

    public int AbsoluteIndex { get; set; }
    public int ParameterId { get; set; }
}
