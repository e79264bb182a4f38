namespace IxleNor.Core.Controllers;

/// the physical kind of a controller. integers are the wire format on device.controller_physical_type.
public enum ControllerPhysicalType
{
    /// <summary>
    /// 0 is the default for an unset wire value; the rest count up from 1.
    /// </summary>
    Unknown = 0,
    Knob,
    Fader,
    Button,
    Pad,
    Key,
    Wheel,
    Pedal,
}
