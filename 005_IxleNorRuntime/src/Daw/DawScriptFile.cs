namespace IxleNor.Runtime.Daw;

/// <summary>
/// Shared bytes-on-disk mechanics for the Documents-folder script installers
/// (<see cref="CubaseRemoteInstaller"/>, <see cref="BitwigScriptInstaller"/>,
/// <see cref="LogicProScriptInstaller"/>): byte-identity comparison so a re-run against an
/// unchanged bundled script is a no-op rather than a rewrite, and the newest-timestamp query.
/// </summary>
internal static class DawScriptFile {
    /// <summary>
    /// Writes <paramref name="content"/> to <paramref name="path"/> only when the bytes on disk
    /// differ. Returns true when a differing file already existed and was overwritten; false when
    /// the file was newly created or was already identical (and left untouched).
    /// </summary>
    public static bool WriteIfChanged(string path, byte[] content) {
        // Returns false on a match, the same as for a newly created file, so callers cannot use
        // the result to tell whether anything was written.
        if (Matches(path, content)) {
            return false;
        }

        // Checked before writing, since afterwards the file always exists.
        var existedBefore = File.Exists(path);
        File.WriteAllBytes(path, content);
        return existedBefore;
    }

    public static bool WriteIfChanged(string path, Stream content) =>
        WriteIfChanged(path, ReadAll(content));

    public static bool WriteIfChanged(string path, string content) =>
        WriteIfChanged(path, System.Text.Encoding.UTF8.GetBytes(content));

    /// <summary>
    /// The newest write timestamp among the files that exist — null when none of them does.
    /// </summary>
    public static DateTime? NewestWriteTimeUtc(IEnumerable<string> paths) {
        DateTime? newest = null;
        foreach (var path in paths) {
            if (!File.Exists(path)) {
                continue;
            }

            var time = File.GetLastWriteTimeUtc(path);
            // Strictly newer times replace the held one; on ties the earliest path seen is kept,
            // which doesn't change the result.
            if (newest is { } heldNewest && time <= heldNewest) {
                continue;
            }
            newest = time;
        }

        return newest;
    }

    // An unreadable file (locked by the DAW, say) reads as different, so the caller's write
    // attempt surfaces the failure.
    private static bool Matches(string path, byte[] content) {
        try {
            return File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(content);
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return false;
        }
    }

    private static byte[] ReadAll(Stream content) {
        using var buffer = new MemoryStream();
        // Reads from the stream's current position to its end; the stream is not rewound.
        content.CopyTo(buffer);
        return buffer.ToArray();
    }
}
