using System;
using System.Text;

namespace IxleNor.Core.Logging;

/// <summary>
/// Keeps the user's home folder out of a diagnostics log, since an absolute path carries the OS
/// username into every log line.
/// </summary>
public static class LoggablePath {
    /// <summary>
    /// <paramref name="path"/> with the user's home folder collapsed to <c>~</c> - or an empty / missing
    /// path read as <c>(none)</c>, so a log line never ends on a bare separator.
    /// </summary>
    /// <remarks>The result is for logs only; never use it to access the file.</remarks>
    public static string Of(string? path) {
        return string.IsNullOrEmpty(path) ? "(none)" : Scrub(path);
    }

    /// <inheritdoc cref="Scrub(string, string?)" />
    public static string Scrub(string text) {
        return Scrub(text, Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
    }

    /// <summary>
    /// Every occurrence of <paramref name="home"/> in <paramref name="text"/> that ends at a path
    /// separator or at the end of the text becomes <c>~</c> (so <c>/home/user/.foo</c> reads as
    /// <c>~/.foo</c> in a log line).
    /// </summary>
    public static string Scrub(string text, string? home) {
        if (string.IsNullOrEmpty(text)) {
            return text ?? "";
        }

        // Trailing separators are trimmed so a home of "/home/user/" still matches
        // "/home/user/.foo" and leaves its separator in place.
        string? trimmed = home?.TrimEnd('/', '\\');
        // A bare "/" or "C:" home can only be a misconfigured environment, and "/" would collapse
        // every absolute path in the message.
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length < 2) {
            return text;
        }

        // The capacity is the input length because a scrubbed result is never longer than its
        // input.
        StringBuilder scrubbed = new(text.Length);
        int copiedUpTo = 0;
        while (true) {
            // Matching ignores case because Windows paths can differ in casing and still name the
            // same folder.
            int match = text.IndexOf(trimmed, copiedUpTo, StringComparison.OrdinalIgnoreCase);
            if (match < 0) {
                break;
            }

            int afterMatch = match + trimmed.Length;
            // A match that runs on into a longer name (e.g. "/home/user2") is not the home folder.
            bool atBoundary = afterMatch == text.Length || IsSeparator(text[afterMatch]);

            if (atBoundary) {
                scrubbed.Append(text, copiedUpTo, match - copiedUpTo).Append('~');
            } else {
                // A match that is not at a boundary is copied through unchanged, and the search
                // resumes after it.
                scrubbed.Append(text, copiedUpTo, afterMatch - copiedUpTo);
            }

            // Every match advances this past its end, so it stays zero only when nothing matched.
            copiedUpTo = afterMatch;
        }

        if (copiedUpTo == 0) {
            return text; // common case: nothing to scrub
        }

        return scrubbed.Append(text, copiedUpTo, text.Length - copiedUpTo).ToString();
    }

    private static bool IsSeparator(char c) => c == '/' || c == '\\';
}
