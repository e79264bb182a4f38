using IxleNor.Core.Controls;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// A hardware control mapping for one parameter on the Garrotia.
///
/// Physical control, step count and behaviour are fixed per mapping.
/// </summary>
public record GarrotiaParameterMapping(
    int ParameterId,
    string ParameterName,
    int DeviceIndex,
    int Page,
    string PageName,
    ControlType ControlType,
    ControlBehaviorType ControlBehaviorType,
    int Steps,
    float MinValue,
    float MaxValue);
