namespace IxleNor.Core.Controllers;

/// <summary>
/// the role a MIDI binding fills in hardware.
/// </summary>
public enum LayoutSlotType
{
    /// <summary>
    /// Numbering starts at 0 with Knob, and later members count up from there.
    /// </summary>
    Knob = 0,
    Button,
    Encoder,
}
