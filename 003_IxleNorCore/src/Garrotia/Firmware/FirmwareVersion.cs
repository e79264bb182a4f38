using System.Buffers.Binary;

namespace IxleNor.Core.Garrotia.Firmware;

/// <summary>The semantic firmware version — client's and deck's alike.</summary>
/// <remarks>Ordered, so "older than" is <c>firmware &lt; AnyVersion.Major.Minor.0</c>.</remarks>
public readonly record struct FirmwareVersion(byte Major, byte Minor, ushort Patch) : IComparable<FirmwareVersion>
{
    /// <inheritdoc />
    public int CompareTo(FirmwareVersion other)
    {
        // Compares field by field, most significant first, so 1.0.0 is greater than 0.255.65535
        // even though the patch is larger.
        var major = Major.CompareTo(other.Major);
        if (major != 0) return major;
        var minor = Minor.CompareTo(other.Minor);
        return minor != 0 ? minor : Patch.CompareTo(other.Patch);
    }

    /// <summary>
    /// The operators route through CompareTo, so ordering always agrees with the tuple order Major,
    /// Minor, Patch.
    /// </summary>
    public static bool operator <(FirmwareVersion left, FirmwareVersion right) => left.CompareTo(right) < 0;
    public static bool operator >(FirmwareVersion left, FirmwareVersion right) => left.CompareTo(right) > 0;
    public static bool operator <=(FirmwareVersion left, FirmwareVersion right) => left.CompareTo(right) <= 0;
    public static bool operator >=(FirmwareVersion left, FirmwareVersion right) => left.CompareTo(right) >= 0;

    /// <inheritdoc />
    public override string ToString() => $"{Major}.{Minor}.{Patch}";
}

/// <summary>Reads the version an MCUboot image claims to be.</summary>
/// <remarks>
///     MCUboot's image header, version field: 	https://github.com/mcu-tools/mcuboot/blob/main/boot/bootutil/include/bootutil/image.h
/// </remarks>
public static class McubootImage
{
    /// <summary>The magic word of every versioned image: <c>MCUboot v2.0</c>.</summary>
    private const uint Magic = 0x96f3_b83d;

    /// <summary>The bytes an image must hold before the header version can be read.</summary>
    public const int MinimumLength = 24;

    /// <summary>The header version's offset.</summary>
    private const int VersionOffset = 20;

    /// <summary>Reads the version from the head of an image; false when it is no versioned image.</summary>
    public static bool TryReadVersion(ReadOnlySpan<byte> image, out FirmwareVersion version)
    {
        // Default is set first so a false return always leaves version as 0.0.0.
        version = default;
        // Shorter spans are rejected before any read; the patch read ends at byte 24, which is why
        // MinimumLength is 24.
        if (image.Length < MinimumLength) return false;
        // The magic word is read little-endian from offset 0; any other value means the image
        // carries no readable version.
        if (BinaryPrimitives.ReadUInt32LittleEndian(image) != Magic) return false;
        // Major and minor are single bytes at 20 and 21, and the patch is a little-endian ushort
        // at 22, so bytes 00 05 03 00 read as 0.5.3.
        version = new FirmwareVersion(image[VersionOffset], image[VersionOffset + 1],
            BinaryPrimitives.ReadUInt16LittleEndian(image[22..]));
        return true;
    }
}
