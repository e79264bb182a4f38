/*
 * Entity that stores one hardware control's MIDI address (message type, number, channel) and value
 * range for a configured controller device, tied to that device through ControllerDeviceId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace IxleNor.Core.Controllers;

/// <summary>Persistent hardware mapping for one configured controller.</summary>
public class ControllerSlot
{
    [Key]
    public int Id { get; set; }

    public int ControllerDeviceId { get; set; }

    [JsonIgnore]
    [ForeignKey(nameof(ControllerDeviceId))]
    public ControllerDevice? ControllerDevice { get; set; }

    public MidiMessageType MessageType { get; set; }
    public int Number { get; set; }
    public int Channel { get; set; }
    public int MinValue { get; set; }
    /// <summary>
    /// Defaults to 127, the top of a 7-bit MIDI data value, while MinValue starts at zero.
    /// </summary>
    public int MaxValue { get; set; } = 127;
    public ControllerPhysicalType PhysicalType { get; set; }
    public string? Label { get; set; }
    public int? Row { get; set; }
    public int? Column { get; set; }
}
