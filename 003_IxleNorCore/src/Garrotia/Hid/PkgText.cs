using System;
using System.Collections.Generic;
using System.Text;
using IxleNor.Core.Garrotia.Firmware;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Queued strings, each written as its key byte followed by the zero terminated ASCII value.
/// A value that does not fit continues in the next package behind a 0xFF marker byte.
/// </summary>
public sealed class PkgText
{
    /// <summary>
    /// Entries keep insertion order and duplicates are allowed, so the same key added twice is sent
    /// twice.
    /// </summary>
    readonly List<(StringType Key, string Value)> _entries = new();

    /// <summary>True when nothing has been added.</summary>
    public bool IsEmpty => _entries.Count == 0;

    /// <summary>Appends a key and its string, the way the host queues a string.</summary>
    public PkgText Add(StringType key, string value)
    {
        _entries.Add((key, value));
        return this;
    }

    /// <summary>Serialises the queued strings into one or more 32 byte payloads.</summary>
    public IReadOnlyList<byte[]> ToPayloads()
    {
        var payloads = new List<byte[]>();
        var buffer = new byte[GarrotiaFrame.PayloadSize];
        int position = 0;

        void Flush()
        {
            payloads.Add(buffer);
            buffer = new byte[GarrotiaFrame.PayloadSize];
            position = 0;
        }

        foreach (var (key, rawString) in _entries)
        {
            // One extra byte is allocated for the zero terminator, which the new array already
            // holds.
            byte[] bytes = new byte[Encoding.ASCII.GetByteCount(rawString) + 1];
            // ASCII encoding replaces characters outside ASCII, so callers should Sanitize first.
            Encoding.ASCII.GetBytes(rawString.AsSpan(), bytes);

            int stringPosition = 0;
            bool first = true;

            // The first pass always runs, so even an empty string sends its key and terminator.
            while (first || stringPosition < bytes.Length)
            {
                // a key byte and at least one value byte must fit
                if (position + 1 >= GarrotiaFrame.PayloadSize) Flush();

                buffer[position++] = (byte)(first ? (byte)key : 0xFF); // 0xFF marks a continuation
                first = false;

                // As much of the value as fits is copied. The remainder loops back behind a 0xFF
                // marker in the next payload.
                int take = Math.Min(GarrotiaFrame.PayloadSize - position, bytes.Length - stringPosition);
                Array.Copy(bytes, stringPosition, buffer, position, take);
                position += take;
                stringPosition += take;
            }
        }

        // A partly filled last buffer is flushed. With no entries, the result is an empty list.
        if (position > 0) Flush();
        return payloads;
    }
}
