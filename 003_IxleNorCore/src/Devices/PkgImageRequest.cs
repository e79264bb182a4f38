namespace IxleNor.Core.Devices;

/// <summary>
///     Represents an image request package.
/// </summary>
public class PkgImageRequest : IPackage
{
    /// <summary>
    ///     Gets or sets the image ID.
    /// </summary>
    public uint ImgId { get; set; }

    /// <summary>
    ///     Converts the current <see cref="PkgImageRequest" /> instance to a byte array.
    /// </summary>
    /// <returns>
    ///     A byte array representing the request.
    /// </returns>
    /// <remarks>
    ///     The resulting byte array is always 32 bytes long.
    /// </remarks>
    public byte[]? ToBytes()
    {
        // Only the 4-byte little-endian ImgId is written. The rest of the packet is zero padding.
        using var memoryStream = new MemoryStream();
        using var writer = new BinaryWriter(memoryStream);
        writer.Write(ImgId);
        var data = memoryStream.ToArray();

        // The written data is always 4 bytes, so this branch never runs and padding always
        // follows.
        if (data.Length >= 32)
        {
            return data;
        }

        // The id is copied into the start of a zeroed 32-byte buffer so the length matches what
        // FromBytes demands.
        var data2 = new byte[32];
        Array.Copy(data, data2, data.Length);

        return data2;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="PkgImageRequest" /> class from a byte array.
    /// </summary>
    /// <param name="bytes">The byte array to parse.</param>
    /// <returns>
    ///     A new instance of the <see cref="PkgImageRequest" /> class
    /// </returns>
    /// <exception cref="ArgumentException">Thrown when the byte array is not of the expected length.</exception>
    public static PkgImageRequest FromBytes(byte[] bytes)
    {
        // The length check mirrors ToBytes; only the first 4 bytes carry data.
        if (bytes.Length != 32)
        {
            throw new ArgumentException($"Byte array must be {32} bytes long.");
        }

        using var memoryStream = new MemoryStream(bytes);
        using var binaryReader = new BinaryReader(memoryStream);
        return new PkgImageRequest
        {
            ImgId = binaryReader.ReadUInt32()
        };
    }
}
