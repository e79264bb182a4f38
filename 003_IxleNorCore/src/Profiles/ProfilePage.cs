/*
 * Stores one page of a profile as an Entity Framework entity, tied to its Profile through
 * ProfileId, ordered by PageIndex, and holding its parameter mappings, which start empty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Profiles;

public class ProfilePage
{
    [Key]
    public int Id { get; set; }

    public int ProfileId { get; set; }

    [JsonIgnore]
    [ForeignKey(nameof(ProfileId))]
    public Profile? Profile { get; set; }

    public int PageIndex { get; set; }

    [MaxLength(255)]
    public string PageName { get; set; } = "";

    public ICollection<ParameterMapping> ParameterMappings { get; set; } = [];
}
