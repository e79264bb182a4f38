/*
 * how a control behaves; the explicit integers fix each member's numeric value.
 */
namespace IxleNor.Core.Controls;

public enum ControlBehaviorType
{
    Continuous = 0,
    Pan = 1,
    Discrete = 2,
    DiscreteWrapping = 3,
    Disabled = 4,
    Toggle = 5,
    Momentary = 6,
    ABToggle = 7,
    Latched = 8,
}
