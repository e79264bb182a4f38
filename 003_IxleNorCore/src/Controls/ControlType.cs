/*
 * the kinds of control, numbered from 1 so no member is 0.
 */
namespace IxleNor.Core.Controls;

public enum ControlType
{
    Knob = 1,
    Button = 2,
    Bypass = 3,
    PresetBank = 4,
}
