namespace IxleNor.Core.Controllers.Definitions;

/// <summary>How an <see cref="EncoderMode"/> is read.</summary>
public static class EncoderModes
{
    /// <summary>Whether the mode sends steps rather than a position.</summary>
    public static bool IsRelative(this EncoderMode mode) => mode != EncoderMode.Absolute;

    /// <summary>
    /// Signed ticks in a value byte. <b>Absolute is zero ticks</b>, not a read of the
    /// value: an absolute dial's position is read off the value itself.
    /// </summary>
    public static int Ticks(this EncoderMode mode, byte value)
    {
        // Unknown modes fall through to zero ticks, the same as Absolute.
        switch (mode)
        {
            case EncoderMode.Absolute:
                return 0;
            case EncoderMode.RelativeTwosComplement:
                // 0–63 count up; 64–127 wrap to negative, so 127 is -1 and 65 is -63.
                return value <= 63 ? value : value - 128;
            case EncoderMode.RelativeBinaryOffset:
                // 64 is rest: 65 is +1, 63 is -1, 0 is -64.
                return value - 64;
            case EncoderMode.RelativeSignedBit:
                // Bit 6 carries the sign and the low six bits the size: 0x41 is -1, 0x01 is +1,
                // and 0x40 is a negative zero, read as 0.
                return (value & 0x40) != 0 ? -(value & 0x3F) : value & 0x3F;
            default:
                return 0;
        }
    }
}
