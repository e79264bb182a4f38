using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// A Garrotia button press issued on a plugin parameter instead of a transport action.
/// </summary>
public readonly record struct GarrotiaButtonBinding(
    ParamRef Parameter,
    ControlBehaviorType Behavior);
