using System;
using IxleNor.Core.Garrotia;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Profiles;

/// <summary>One of the 12 knobs of a <see cref="GarrotiaPage"/>, identified by its parameter reference.</summary>
/// <param name="Param">The parameter the knob controls.</param>
/// <param name="Config">The knob's hardware configuration.</param>
public readonly record struct ProfileKnob(ParamRef Param, Devices.GarrotiaKnobConfig Config);

/// <summary>
/// A named page of the Garrotia's paging cycle: the knob slots and the button slots.
/// </summary>
/// <param name="Name">The page name, for display and settings UI.</param>
/// <param name="Params">
/// The device's knob slots. A null entry means the knob is unused on this page.
/// </param>
/// <param name="Buttons">
/// The device's button slots. A null binding leaves the slot idle; omitted (empty), every slot is idle.
/// </param>
public readonly record struct GarrotiaPage(string Name, ParamRef?[] Params, GarrotiaButtonBinding?[] Buttons)
{
    /// <summary>
    /// Knob-only page: Buttons is empty, which leaves every button slot idle.
    /// </summary>
    public GarrotiaPage(string name, ParamRef?[] @params) : this(name, @params, Array.Empty<GarrotiaButtonBinding?>()) { }
}
