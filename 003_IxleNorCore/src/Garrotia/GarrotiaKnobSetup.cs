using IxleNor.Core.Controls;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// How a plugin parameter should drive its knob: step count and the behaviour
/// that decides how stale hardware encoders are tracked.
/// </summary>
public readonly record struct GarrotiaKnobSetup(ushort Steps, ControlBehaviorType Behavior);
