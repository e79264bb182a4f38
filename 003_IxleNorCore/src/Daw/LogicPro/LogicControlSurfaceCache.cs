using System.Buffers.Binary;
using System.Text;

namespace IxleNor.Core.Daw.LogicPro;

/// <summary>Logic Pro's cached control-surface list: a RIFF-style container (FORM, 4-byte
/// little-endian length, "FCSS") whose chunks store their 4-byte tag byte-reversed, followed
/// by a little-endian length and the data. The "DEV " chunks open each attached surface's
/// record, which names the surface in its LMAN/LMOD attribute chunks.
/// Removal excises the whole "DEV " record with its attribute chunks, drops the attached
/// FADR assignment chunks aimed at it, and renumbers the owner index (byte 22) of every
/// attached assignment chunk aimed at a record after it.</summary>
public static class LogicControlSurfaceCache
{
    // "DEV " device record opener; "FADR" assignment chunk, byte 2 assignment kind (2 folder
    // zone), byte 22 owning device index, byte 25 the attach state (255 attached, 0 detached).
    private const string DeviceTag = "DEV ";
    private const string AssignmentTag = "FADR";
    private const string MidiPortTag = "CMP ";
    private const int HeaderLength = 12;
    const int DeviceRecordLength = 0xF0;
    private const int AssignmentKindOffset = 2;
    private const int OwnerOffset = 22;
    private const int AttachedOffset = 25;
    private const int MinimumAssignmentLength = 26;
    private const byte Attached = 0xFF;
    private const byte Detached = 0x00;
    private const byte ZoneKind = 2;
    private const int FolderMarkerOffset = 26;
    private const int FolderMarkerLength = 4;
    private const int NameLengthOffset = 47;
    private const string FolderModelSeparator = ": ";
    private const string FolderInstanceSeparator = " #";

    private static readonly byte[] FormHeader = "MROF"u8.ToArray();
    private static readonly byte[] FormType = "FCSS"u8.ToArray();
    private static readonly string[] DeviceAttributeTags = ["OSCN", "OSCH", "LMAN", "LMOD"];

    /// <summary>Every "DEV " device record owned by $manufacturer whose LMOD attribute (the
    /// model name) is in $models, with every assignment aimed at that record excised.</summary>
    /// <param name="cache">The raw cache bytes. Not modified.</param>
    /// <param name="manufacturer">The manufacturer to match, compared exactly.</param>
    /// <param name="models">The model names to remove.</param>
    /// <returns>
    /// Removed when $models matched, else NothingToRemove; Unrecognised when $cache is not a
    /// container this file decodes (bad signature or an assignment chunk of unknown layout)
    /// or one of the matched records does not follow the 240-byte record layout;
    /// Removed's Bytes is the whole new file, Names the model of each record removed.
    /// </returns>
    public static LogicCacheEdit RemoveSurfaces(
        byte[] cache,
        string manufacturer,
        IReadOnlyCollection<string> models)
    {
        // Each edit parses the bytes afresh, so a rejected or empty edit hands back the caller's
        // original array untouched.
        var chunks = Parse(cache);
        // The owner index check needs the device count from before any removal, because every
        // later renumbering assumes each attached owner index is already in range.
        if (chunks is null || !AssignmentsAreRecognised(chunks, Devices(chunks).Count))
        {
            return new LogicCacheEdit(LogicCacheEditOutcome.Unrecognised, cache, Array.Empty<string>());
        }

        var removed = new List<string>();
        while (true)
        {
            // The device list is rebuilt every pass: each removal shifts chunk positions and owner
            // indexes, so indexes from an earlier pass would be stale.
            var devices = Devices(chunks);
            var owner = devices.FindIndex(
                d => d.Manufacturer == manufacturer && d.Model is { } model && models.Contains(model));
            if (owner < 0)
            {
                break;
            }
            if (!RemoveDevice(chunks, devices, owner))
            {
                // If any record fails the layout check, the whole call reports Unrecognised with
                // the original bytes, even when earlier passes already removed records.
                return new LogicCacheEdit(LogicCacheEditOutcome.Unrecognised, cache, Array.Empty<string>());
            }
            // devices is the list from before this removal, so owner still names the record just
            // removed.
            removed.Add(devices[owner].Model!);
        }

        return removed.Count == 0
            ? new LogicCacheEdit(LogicCacheEditOutcome.NothingToRemove, cache, Array.Empty<string>())
            : new LogicCacheEdit(LogicCacheEditOutcome.Removed, Serialize(chunks), removed);
    }

    /// <summary>Removes the detached FADR assignment chunks that follow a folder-zone chunk
    /// whose model is in $models (or a numbered instance of one), keeping the folder-zone
    /// chunks themselves and the device records.</summary>
    public static LogicCacheEdit RemoveLeftovers(byte[] cache, IReadOnlyCollection<string> models)
    {
        var chunks = Parse(cache);
        if (chunks is null || !AssignmentsAreRecognised(chunks, Devices(chunks).Count))
        {
            return new LogicCacheEdit(LogicCacheEditOutcome.Unrecognised, cache, Array.Empty<string>());
        }

        var removed = new List<string>();
        string? folder = null;
        var kept = new List<Chunk>();
        foreach (var chunk in chunks)
        {
            // A folder-zone chunk opens a run. If its model is not listed, folder becomes null and
            // the run is kept.
            if (chunk.Tag == AssignmentTag && FolderModel(chunk) is { } model)
            {
                // A numbered instance counts as its model: "Model #2" matches "Model", but
                // "Model2" does not.
                folder = models.FirstOrDefault(m => model == m || model.StartsWith(m + FolderInstanceSeparator));
            }
            else if (folder is not null && chunk.Tag == AssignmentTag && chunk.Data[AttachedOffset] == Detached)
            {
                // Removal reasons are logged once per folder, not once per chunk.
                if (!removed.Contains(folder))
                {
                    removed.Add(folder);
                }
                continue;
            }
            kept.Add(chunk);
        }
        return removed.Count == 0
            ? new LogicCacheEdit(LogicCacheEditOutcome.NothingToRemove, cache, Array.Empty<string>())
            : new LogicCacheEdit(LogicCacheEditOutcome.Removed, Serialize(kept), removed);
    }

    private static string? FolderModel(Chunk chunk)
    {
        var data = chunk.Data;
        // Reading needs byte 47 (the name length), a folder-zone kind, and four zero marker bytes
        // at 26..29. Any other chunk is not a folder zone.
        if (data.Length <= NameLengthOffset
            || data[AssignmentKindOffset] != ZoneKind
            || data.AsSpan(FolderMarkerOffset, FolderMarkerLength).IndexOfAnyExcept((byte)0) >= 0)
        {
            return null;
        }
        var length = data[NameLengthOffset];
        // The name starts at byte 48, so a length of 10 needs at least 58 bytes of data.
        if (48 + length > data.Length)
        {
            return null;
        }
        var raw = CString(data[48..(48 + length)]);
        var separator = raw.IndexOf(FolderModelSeparator, StringComparison.Ordinal);
        // Only the text after the first ": " is the model; for "Folder: Model" that is "Model". A
        // name without the separator is not a folder zone.
        return separator >= 0 ? raw[(separator + FolderModelSeparator.Length)..] : null;
    }

    /// <summary>The model name each "DEV " record owned by $manufacturer carries, one per
    /// record with a model in cache order, or null if $cache is not a container this file
    /// decodes.</summary>
    public static IReadOnlyList<string>? ListedSurfaces(byte[] cache, string manufacturer) =>
        Parse(cache) is { } chunks
            ? (IReadOnlyList<string>)Devices(chunks)
                .Where(d => d.Manufacturer == manufacturer)
                .Select(d => d.Model)
                .OfType<string>()
                .ToList()
            : null;

    /// <summary>Excises the record at $owner: its "DEV " chunk and attribute chunks, every
    /// attached FADR assignment chunk aimed at it, and renumbers the owner index of every
    /// attached assignment chunk above it. False when $owner's record does not follow the
    /// 240-byte layout with its four attribute chunks, performing no edit.</summary>
    private static bool RemoveDevice(List<Chunk> chunks, List<Device> devices, int owner)
    {
        var device = devices[owner];
        // The record must be exactly 240 bytes and followed by exactly OSCN, OSCH, LMAN, LMOD in
        // that order. Otherwise nothing is removed.
        if (chunks[device.ChunkIndex].Data.Length != DeviceRecordLength
            || !chunks.Skip(device.ChunkIndex + 1)
                .Take(device.ChunkCount - 1)
                .Select(c => c.Tag)
                .SequenceEqual(DeviceAttributeTags))
        {
            return false;
        }

        chunks.RemoveRange(device.ChunkIndex, device.ChunkCount);
        // This runs after the range removal, but it matches by the owner byte, not by position, so
        // the order between these two steps does not matter.
        chunks.RemoveAll(c => IsAttachedAssignment(c) && c.Data[OwnerOffset] == owner);
        // Example: with records 0, 1 and 2, removing 1 drops owner-1 assignments and turns owner 2
        // into 1, so indexes stay dense.
        foreach (var higher in chunks.Where(c => IsAttachedAssignment(c) && c.Data[OwnerOffset] > owner))
        {
            // The byte is changed in place in the chunk's own array, which Parse copied out of the
            // input, so the caller's cache stays unchanged.
            higher.Data[OwnerOffset]--;
        }

        return true;
    }

    /// <summary>An assignment chunk flagged attached (255 at byte 25), the only kind whose
    /// byte 22 indexes an owning device record.</summary>
    private static bool IsAttachedAssignment(Chunk chunk) =>
        chunk.Tag == AssignmentTag && chunk.Data[AttachedOffset] == Attached;

    /// <summary>Every FADR chunk is at least 26 bytes long and either detached, or attached
    /// with an owner index inside the device list and zero bytes 23 and 24.</summary>
    private static bool AssignmentsAreRecognised(List<Chunk> chunks, int deviceCount) =>
        chunks.Where(c => c.Tag == AssignmentTag).All(chunk => chunk.Data.Length >= MinimumAssignmentLength
            && chunk.Data[AttachedOffset] switch
            {
                Detached => true,
                Attached => chunk.Data[OwnerOffset] < deviceCount
                    && chunk.Data[23] == 0 && chunk.Data[24] == 0,
                _ => false // a flag value never seen: do not guess.
            });

    /// <summary>The "DEV " records, each spanning the chunks up to the next "DEV ", "CMP " or
    /// FADR chunk, with its "LMAN" manufacturer and "LMOD" model attributes.</summary>
    private static List<Device> Devices(List<Chunk> chunks)
    {
        var devices = new List<Device>();
        for (var i = 0; i < chunks.Count; i++)
        {
            if (chunks[i].Tag != DeviceTag)
            {
                continue;
            }
            var end = i + 1;
            // A record ends at the next "DEV ", "CMP " or FADR chunk, or at the end of the file.
            // Any other tags in between belong to it.
            while (end < chunks.Count && chunks[end].Tag is not (DeviceTag or MidiPortTag or AssignmentTag))
            {
                end++;
            }

            Dictionary<string, string> attributes = chunks.Take(end).Skip(i + 1)
                .Where(c => DeviceAttributeTags.Contains(c.Tag))
                .GroupBy(c => c.Tag)
                .ToDictionary(g => g.Key, g => CString(g.First().Data));

            devices.Add(new Device(
                i,
                end - i,
                attributes.GetValueOrDefault("LMAN"),
                attributes.GetValueOrDefault("LMOD")));
        }
        return devices;
    }

    /// <summary>Nothing of the FORM layout is assumed beyond its two signature runs and its
    /// self-described length, and every input byte lands back in the output.</summary>
    private static List<Chunk>? Parse(byte[] cache)
    {
        if (cache.Length < HeaderLength
            || !cache.AsSpan(0, 4).SequenceEqual(FormHeader)
            || !cache.AsSpan(8, 4).SequenceEqual(FormType)
            || BinaryPrimitives.ReadUInt32LittleEndian(cache.AsSpan(4)) != cache.Length - 8)
        {
            return null;
        }

        var chunks = new List<Chunk>();
        var offset = HeaderLength;
        while (offset < cache.Length)
        {
            if (offset + 8 > cache.Length)
            {
                return null;
            }
            var length = BinaryPrimitives.ReadUInt32LittleEndian(cache.AsSpan(offset + 4));
            // Comparing against the bytes remaining rejects a length that overruns the file, and
            // it happens before the int cast, so a huge uint cannot wrap.
            if (length > cache.Length - offset - 8)
            {
                return null;
            }
            // Chunk tags are stored byte-reversed on disk, so "RDAF" on disk reads as FADR here.
            // Latin-1 maps each byte to one char, so the round trip is exact.
            var tag = Encoding.Latin1.GetString(cache.AsSpan(offset, 4).ToArray().Reverse().ToArray());
            chunks.Add(new Chunk(tag, cache.AsSpan(offset + 8, (int)length).ToArray()));
            offset += 8 + (int)length;
        }
        return chunks;
    }

    private static byte[] Serialize(List<Chunk> chunks)
    {
        using var body = new MemoryStream();
        // "FCSS" goes inside the body, so the length written below matches the rule Parse checks.
        body.Write(FormType);
        foreach (var chunk in chunks)
        {
            // The tag is reversed back so it is written in its on-disk order.
            body.Write(Encoding.Latin1.GetBytes(chunk.Tag).Reverse().ToArray());
            WriteLength(body, chunk.Data.Length);
            body.Write(chunk.Data);
        }

        using var output = new MemoryStream();
        output.Write(FormHeader);
        WriteLength(output, body.Length);
        body.WriteTo(output);
        return output.ToArray();
    }

    private static void WriteLength(Stream stream, long length)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, (uint)length);
        stream.Write(bytes);
    }

    private static string CString(byte[] data)
    {
        var terminator = Array.IndexOf(data, (byte)0);
        // A name with no zero terminator uses all of its bytes.
        return Encoding.Latin1.GetString(data, 0, terminator < 0 ? data.Length : terminator);
    }

    private sealed record Chunk(string Tag, byte[] Data);

    private sealed record Device(int ChunkIndex, int ChunkCount, string? Manufacturer, string? Model);
}
