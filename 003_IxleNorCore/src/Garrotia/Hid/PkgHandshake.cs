using System;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Handshake request and response, payload bytes 0 through 4.
/// </summary>
public sealed class PkgHandshake
{
    /// <summary>The USB byte, payload byte 0.</summary>
    public byte Usb { get; init; }

    /// <summary>Firmware major version.</summary>
    public byte Major { get; private init; }

    /// <summary>Firmware minor version.</summary>
    public byte Minor { get; private init; }

    /// <summary>Firmware patch version.</summary>
    public byte Patch { get; private init; }

    /// <summary>The handshake state byte.</summary>
    public HandshakeState State { get; init; }

    /// <summary>Serialises the five handshake bytes.</summary>
    public byte[] ToBytes() => new byte[] { Usb, Major, Minor, Patch, (byte)State };

    /// <summary>Reads the dial's half of the exchange.</summary>
    /// <exception cref="ArgumentException"><paramref name="bytes"/> is shorter than the five that carry everything.</exception>
    public static PkgHandshake FromBytes(ReadOnlySpan<byte> bytes)
    {
        // Only the first five bytes are read. A full 32 byte payload is accepted.
        if (bytes.Length < 5)
            throw new ArgumentException("Handshake payload must be at least 5 bytes.", nameof(bytes));
        return new PkgHandshake
        {
            Usb = bytes[0],
            Major = bytes[1],
            Minor = bytes[2],
            Patch = bytes[3],
            State = (HandshakeState)bytes[4],
        };
    }
}
