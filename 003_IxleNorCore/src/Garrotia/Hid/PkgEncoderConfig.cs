using System.Buffers.Binary;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// The twelve encoders' motion profiles, split across the two 32 byte Encoder Config packages.
/// </summary>
public sealed class PkgEncoderConfig
{
    /// <summary>Detents per encoder revolution, per encoder.</summary>
    public byte[] Pulses { get; } = new byte[12];

    /// <summary>Acceleration per encoder.</summary>
    public byte[] Acceleration { get; } = new byte[12];

    /// <summary>Deceleration per encoder.</summary>
    public byte[] Deceleration { get; } = new byte[12];

    /// <summary>Maximum turn speed per encoder.</summary>
    public byte[] MaxSpeed { get; } = new byte[12];

    /// <summary>Serialises encoders 0 through 7 for the first package.</summary>
    public byte[] ToPart1Bytes() => Serialize(0, 8);

    /// <summary>Serialises encoders 8 through 11 for the second package, zero padded.</summary>
    public byte[] ToPart2Bytes() => Serialize(8, 4);

    /// <summary>Puts the four bytes for each encoder from <paramref name="start"/> on.</summary>
    private byte[] Serialize(int start, int count)
    {
        // A fresh buffer is used each time, so part 2's unused bytes 16..31 stay zero.
        var buf = new byte[GarrotiaFrame.PayloadSize];
        for (int i = 0; i < count; i++)
        {
            // Each encoder takes four bytes: pulses, acceleration, deceleration, max speed. Eight
            // encoders fill 32 bytes exactly.
            int e = start + i;
            buf[i * 4 + 0] = Pulses[e];
            buf[i * 4 + 1] = Acceleration[e];
            buf[i * 4 + 2] = Deceleration[e];
            buf[i * 4 + 3] = MaxSpeed[e];
        }
        return buf;
    }
}
