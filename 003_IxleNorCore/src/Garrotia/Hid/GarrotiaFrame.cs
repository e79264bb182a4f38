using System;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>Packs a package into a HID frame, zero padding the 32 byte payload.</summary>
public static class GarrotiaFrame
{
    /// <summary>Bytes per package payload.</summary>
    public const int PayloadSize = 32;

    /// <summary>Bytes on the wire per package, header included.</summary>
    public const int FrameSize = 33;

    /// <summary>
    /// Builds one HID frame from a package type and its payload.
    /// </summary>
    /// <remarks>
    /// The payload is zero padded to <see cref="PayloadSize"/> bytes. Larger payloads are an
    /// error.
    /// </remarks>
    /// <exception cref="ArgumentException">The payload is longer than 32 bytes.</exception>
    public static byte[] Build(PackageType header, ReadOnlySpan<byte> payload)
    {
        // Oversize payloads are rejected instead of being cut. Silent truncation would corrupt
        // strings and images split across packages.
        if (payload.Length > PayloadSize)
            throw new ArgumentException(
                $"Payload of {payload.Length} bytes exceeds {PayloadSize}.", nameof(payload));

        // A new byte array is zero filled, so bytes past a short payload go out as zero padding.
        byte[] frame = new byte[FrameSize];
        frame[0] = (byte)header;
        // The payload starts at byte 1, after the single header byte.
        payload.CopyTo(frame.AsSpan(1));
        return frame;
    }
}
