using System;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Image start request: the image id at offset 0 and its byte length at offset 4, both little
/// endian, with the rest zero.
/// </summary>
public sealed class PkgImageStart
{
    public uint ImageId { get; set; }
    public uint DataLength { get; set; }
    
    public byte[] ToBytes()
    {
        var params_data = new byte[32];
        // The id is expected to come from GarrotiaImageId, so it is never zero.
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(params_data.AsSpan(0), ImageId);
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(params_data.AsSpan(4), DataLength);
        
        return params_data;
    }
}
