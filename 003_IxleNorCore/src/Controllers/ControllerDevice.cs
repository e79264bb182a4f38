/*
 * Entity Framework Core entity for one controller device, with optional port name, grid size and
 * its collection of slots.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace IxleNor.Core.Controllers;

/// <summary>
/// The unique index allows at most one row per ModelId.
/// </summary>
[Index(nameof(ModelId), IsUnique = true)]
public class ControllerDevice
{
    [Key]
    public int Id { get; set; }

    [Required]
    public string ModelId { get; set; } = "";

    [Required]
    public string Name { get; set; } = "";

    public string? Manufacturer { get; set; }
    public string? MidiPortName { get; set; }

    public int? LayoutRows { get; set; }
    public int? LayoutColumns { get; set; }

    public ICollection<ControllerSlot> Slots { get; set; } = new List<ControllerSlot>();

    [Required]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    [Required]
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
