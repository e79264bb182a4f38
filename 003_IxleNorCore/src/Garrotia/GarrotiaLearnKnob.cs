using System.Runtime.CompilerServices;
using IxleNor.Core.Controls;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// Picks the right control setup for a knob parameter behind Garrotia MIDI-learn.
/// </summary>
/// <remarks>
/// Real choices are stepped: the plugin reports how many there are, and the learn
/// scan gives only the first.
///
/// One step is no choice at all, so it is not learnable. It is folded into the
/// unmapped dial rather than left in the menu as a control that can only be wrong.
///
/// Two steps wrap rather than clamp. Clamping maps extra movement back onto the
/// same value — and because that value is already there, the change detector
/// reports nothing, so the display stops following and reads back as if the knob
/// were broken.
///
/// Soft takeover anchors analog params, which a stepped control is not. Left on,
/// it would make the hardware deliver the plugin's current value, and a hardware
/// step is already one full notch: the first click would announce a change that
/// never happened. The menu keeps the chosen setting as stored and only suppresses
/// the anchoring, so the choice survives leaving steps.
/// </remarks>
public static class GarrotiaLearnKnob
{
    /// Used only on hardware without SysEx, which can never learn, or transiently
    /// in a layout where nothing maps this dial.
    public static readonly GarrotiaKnobSetup Unmapped =
        new(2, ControlBehaviorType.DiscreteWrapping);

    /// <summary>
    /// Steps is the plugin's choice count and stepped the learned first step. A zero or a
    /// last-choice step wraps, otherwise the given behaviour stays.
    /// </summary>
    public static GarrotiaKnobSetup For(
        ushort steps, ushort stepped, ControlBehaviorType behavior)
    {
        // Zero or one step offers no choice, so it becomes the unmapped dial.
        if (steps < 2)
            return Unmapped;

        // With steps of 5, a stepped value of 4 or more wraps; 3 keeps the passed behaviour.
        bool wraps = stepped == 0 || stepped >= steps - 1;
        return new GarrotiaKnobSetup(steps,
            wraps ? ControlBehaviorType.DiscreteWrapping : behavior);
    }
}
