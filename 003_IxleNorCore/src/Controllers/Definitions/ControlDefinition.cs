using IxleNor.Core.Controllers;

namespace IxleNor.Core.Controllers.Definitions;

/// <summary>
/// One control with both halves of what it is: where it sits on the surface, and how it
/// speaks MIDI between the controller and a patch.
/// </summary>
/// <param name="Kind">The renderer's role for it.</param>
/// <param name="Row">Grid cell.</param>
/// <param name="Column">Grid cell.</param>
/// <param name="Input">What the control sends.</param>
/// <param name="Mode">How an encoder's value is read, when <paramref name="Input"/> is one.</param>
/// <param name="Feedback">What lights it, when something outside the controller drives it.</param>
/// <param name="Resolution">Distinct positions an ordinary dial has.</param>
/// <param name="Color">What lights it, when IxleNor does that itself.</param>
/// <param name="Takeover">How it voices a value IxleNor did not send.</param>
/// <param name="Address">The address it is handed out on, when that is not its input number.</param>
public sealed record ControlDefinition(
    LayoutSlotType Kind,
    int Row,
    int Column,
    MidiBinding Input,
    EncoderMode Mode,
    MidiBinding? Feedback,
    int Resolution = 128,
    ColorOutput? Color = null,
    Takeover Takeover = Takeover.Jump,
    int? Address = null)
{
    /// <summary>The address the control is handed out and answered on.</summary>
    public int OutputAddress => Address ?? Input.Number;
}
