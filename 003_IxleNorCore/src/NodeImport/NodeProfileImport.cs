using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace IxleNor.Core.NodeImport;

/// <summary>Records that a NODE user profile's content was converted into a IxleNor one.</summary>
/// <remarks>
/// The import is a <b>one-off conversion</b>, not a live link: editing the IxleNor profile afterwards does not
/// reach back into NODE.
/// </remarks>
public class NodeProfileImport
{
    /// <summary>The <i>NODE</i> record's <c>Id</c>.</summary>
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int NodeProfileId { get; set; }
    /// <summary>
    /// The IxleNor profile created from that NODE record.
    /// </summary>
    public int ProfileId { get; set; }

    /// <summary>
    /// Set to UTC at construction; NodeProfileId is the key and is not database-generated, so one
    /// NODE profile has at most one import record.
    /// </summary>
    [Required]
    public DateTime ImportedAt { get; set; } = DateTime.UtcNow;
}
