/*
 * Entity Framework Core entities for a grid layout and its slots, each slot linked back through
 * ControllerLayoutId. Per-page counts are computed from the loaded Slots collection, not stored.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Core.Controllers;

/// <summary>
/// A grid layout (R×C matrix), unique per row and column count.
/// </summary>
[Index(nameof(Rows), nameof(Columns), IsUnique = true)]
public class ControllerLayout
{
    [Key]
    public int Id { get; set; }
    public int Rows { get; set; }
    public int Columns { get; set; }

    /// <summary>
    /// Slots without an offset sit on the grid but take no page position; an unloaded Slots
    /// collection counts 0.
    /// </summary>
    [NotMapped]
    public int SlotsPerPage => Slots.Count(s => s.SlotOffset.HasValue);

    /// <summary>
    /// GridResolver rejects a layout where this is 0.
    /// </summary>
    [NotMapped]
    public int KnobSlotsPerPage => Slots.Count(s => s.SlotOffset.HasValue && s.SlotType is LayoutSlotType.Knob or LayoutSlotType.Encoder);

    public ICollection<ControllerLayoutSlot> Slots { get; set; } = new List<ControllerLayoutSlot>();

    [Required]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    [Required]
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}

public class ControllerLayoutSlot
{
    [Key]
    public int Id { get; set; }
    public int ControllerLayoutId { get; set; }

    /// <summary>
    /// JsonIgnore keeps the slot→layout back reference from looping during serialization.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("ControllerLayoutId")]
    public ControllerLayout? ControllerLayout { get; set; }

    public int Row { get; set; }
    public int Column { get; set; }
    public int? SlotOffset { get; set; }
    public LayoutSlotType SlotType { get; set; }
}
