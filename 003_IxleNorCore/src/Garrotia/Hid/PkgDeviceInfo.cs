using System;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Device Info response.
/// </summary>
public sealed class PkgDeviceInfo
{
    /// <summary>Firmware revision.</summary>
    public uint FwVersion { get; private init; }

    /// <summary>Hardware revision.</summary>
    public uint HwVersion { get; private init; }

    /// <summary>Device serial number.</summary>
    public uint SerialNumber { get; private init; }

    /// <summary>Three word hardware id, in wire order.</summary>
    public uint[] HwId { get; init; } = new uint[3];

    /// <summary>Reads a Device Info payload.</summary>
    /// <exception cref="ArgumentException"><paramref name="bytes"/> is not the 32 byte block.</exception>
    public static PkgDeviceInfo FromBytes(ReadOnlySpan<byte> bytes)
    {
        // Anything under 32 bytes throws. Longer spans are accepted and only the first 32 bytes
        // are read.
        if (bytes.Length < GarrotiaFrame.PayloadSize)
            throw new ArgumentException($"DeviceInfo payload must be {GarrotiaFrame.PayloadSize} bytes.", nameof(bytes));

        // The hardware id sits in bytes 20..31 as three little endian words. Bytes 8..15 are not
        // read.
        var hwId = new uint[3];
        for (int i = 0; i < hwId.Length; i++)
            hwId[i] = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(bytes[(20 + i * 4)..]);

        return new PkgDeviceInfo
        {
            FwVersion = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(bytes),
            HwVersion = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(bytes[4..]),
            SerialNumber = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(bytes[16..]),
            HwId = hwId,
        };
    }
}
