namespace IxleNor.Core.Controllers;

/// building block types of matrix controllers. integers are the wire format.
public enum BuildingBlock
{
    /// 8x1
    Row8 = 8,
    /// 4x3
    Garrotia = 12,
}
