using System;
using System.Buffers.Binary;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>Page setup request, payload bytes 0 through 23.</summary>
public sealed class PkgPageSetup
{
    /// <summary>Which parameter the dial renders selected, wire numbering.</summary>
    public ushort ParamHighlight { get; set; }

    /// <summary>Which soft button the dial renders selected.</summary>
    public ushort ButtonPlaceholder { get; set; }

    /// <summary>Learn mode flag.</summary>
    public bool Learn { get; set; }

    /// <summary>Background image id, zero for none.</summary>
    public uint BkgImageId { get; set; }

    /// <summary>Indicator color, 0xAARRGGBB.</summary>
    public uint PrimaryColor { get; set; }

    /// <summary>Accent color, 0xAARRGGBB.</summary>
    public uint SecondaryColor { get; set; }

    /// <summary>Sound indicator LEDs, bytes 20 through 22.</summary>
    public byte[] Leds { get; set; } = new byte[3];

    /// <summary>Ripple flag, byte 23.</summary>
    public bool Ripple { get; set; }
    
    /// <summary>
    /// Fixed layout: two 16 bit words, a learn byte, three zero bytes, then three 32 bit words at
    /// offsets 8, 12 and 16.
    /// </summary>
    public byte[] ToBytes()
    {
        var params_data = new byte[32];
        BinaryPrimitives.WriteUInt16LittleEndian(params_data, ParamHighlight);
        BinaryPrimitives.WriteUInt16LittleEndian(params_data.AsSpan(2), ButtonPlaceholder);
        params_data[4] = (byte)(Learn ? 1 : 0);
        // offset 5/6/7: alignment padding, zero.
        BinaryPrimitives.WriteUInt32LittleEndian(params_data.AsSpan(8), BkgImageId);
        BinaryPrimitives.WriteUInt32LittleEndian(params_data.AsSpan(12), PrimaryColor);
        BinaryPrimitives.WriteUInt32LittleEndian(params_data.AsSpan(16), SecondaryColor);
        // At most three LED bytes are copied. A shorter array leaves the missing bytes zero, and
        // extra bytes are ignored.
        Leds.AsSpan(0, Math.Min(3, Leds.Length)).CopyTo(params_data.AsSpan(20));
        // The ripple byte is always written here. Whether the firmware draws it is decided by
        // GarrotiaFirmwareFeatures.
        params_data[23] = (byte)(Ripple ? 1 : 0);
        
        return params_data;
    }
}
