using System;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Chunking for image packages, in one place so the builders and anything else that needs
/// to know what a chunk will carry all agree.
/// </summary>
public static class GarrotiaImageChunks
{
    /// <summary>Fills <paramref name="destination"/> with chunk <paramref name="chunkIndex"/>, zero padded past the end of the image.</summary>
    public static void Fill(ReadOnlySpan<byte> image, int chunkIndex, Span<byte> destination)
    {
        // The destination must be exactly one payload, so each chunk maps to one frame.
        if (destination.Length != GarrotiaFrame.PayloadSize)
            throw new ArgumentException($"Destination must be {GarrotiaFrame.PayloadSize} bytes.", nameof(destination));

        // Chunk n covers bytes n*32 up to n*32+31. For a 70 byte image, chunk 2 takes bytes 64..69
        // and the rest is zeroed.
        int start = chunkIndex * GarrotiaFrame.PayloadSize;
        // The start is checked against the image length, so an index past the last chunk throws
        // instead of sending an empty chunk.
        if (chunkIndex < 0 || start >= image.Length)
            throw new ArgumentOutOfRangeException(nameof(chunkIndex));

        int take = Math.Min(GarrotiaFrame.PayloadSize, image.Length - start);
        image.Slice(start, take).CopyTo(destination);
        // The tail of a reused buffer is cleared, so no bytes from a previous chunk leak into the
        // last one.
        destination[take..].Clear();
    }

    /// <summary>Chunks needed for <paramref name="byteLength"/> bytes.</summary>
    public static int Count(int byteLength) =>
        byteLength <= 0 ? 0 : (byteLength + GarrotiaFrame.PayloadSize - 1) / GarrotiaFrame.PayloadSize;
}
