using System;
using System.Buffers.Binary;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>Position package: two masks, the button and info words and twelve parameter values.</summary>
public sealed class PkgPosition
{
    /// <summary>Mask with all twelve parameter bits set.</summary>
    public static readonly ushort AllKnobsMask = 0x0FFF;

    /// <summary>Which of the twelve parameters this package updates, bit count from the right per <see cref="AllKnobsMask"/>.</summary>
    public ushort MaskParameter { get; set; }

    /// <summary>Which switches this package updates, bit count from the right.</summary>
    public ushort MaskButton { get; set; }

    /// <summary>Soft button state, bit set when down.</summary>
    public ushort Buttons { get; set; }

    /// <summary>Info word, payload bytes 6 and 7.</summary>
    public ushort Info { get; set; }

    /// <summary>Twelve parameter values in wire order.</summary>
    public ushort[] Parameter { get; } = new ushort[12];

    /// <summary>Serialises into the 32 byte block, the four words from offset 0 and the parameters from offset 8.</summary>
    public byte[] ToBytes()
    {
        // The output is always 32 bytes: 8 bytes of words plus 12 two byte parameters.
        var buf = new byte[GarrotiaFrame.PayloadSize];
        BinaryPrimitives.WriteUInt16LittleEndian(buf, MaskParameter);
        BinaryPrimitives.WriteUInt16LittleEndian(buf.AsSpan(2), MaskButton);
        BinaryPrimitives.WriteUInt16LittleEndian(buf.AsSpan(4), Buttons);
        BinaryPrimitives.WriteUInt16LittleEndian(buf.AsSpan(6), Info);
        // Every parameter is written whatever the mask says. The dial's use of values outside the
        // mask is not shown here.
        for (int i = 0; i < Parameter.Length; i++)
            BinaryPrimitives.WriteUInt16LittleEndian(buf.AsSpan(8 + i * 2), Parameter[i]);
        return buf;
    }
}
