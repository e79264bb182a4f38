using System.Text.RegularExpressions;

namespace IxleNor.Core.Scanner;

/// <summary>
/// The Objective-C runtime's duplicate-class warning, recognized once for both
/// platform scanners.
///
/// A library copied into two bundles produces this warning when both are loaded
/// into one process. Identity travels with the bundle a binary belongs to, never
/// with a helper binary's generic label.
/// </summary>
public static partial class DuplicateObjcClassWarning
{
    /// <summary>
    /// The bundle kinds a binary path may sit inside.
    /// </summary>
    private static readonly string[] BundleExtensions = [".component", ".vst3", ".vst", ".clap", ".bundle", ".framework", ".app"];

    /// <summary>
    /// The bundle root — the outermost path segment carrying one of the
    /// <see cref="BundleExtensions"/>; failing that, the last path segment, and
    /// failing that, the path itself.
    /// </summary>
    public static string BundleName(string binaryPath)
    {
        // RemoveEmptyEntries drops the empty segment before a leading slash and any produced by
        // doubled slashes.
        var segments = binaryPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // The first match is the outermost bundle. For
        // ".../Foo.component/Contents/Frameworks/Bar.framework/Bar" the result is "Foo.component",
        // not "Bar.framework". An empty path yields no segments and falls through to the path
        // itself.
        return segments.FirstOrDefault(segment =>
                   BundleExtensions.Any(extension =>
                       segment.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
               ?? segments.LastOrDefault()
               ?? binaryPath;
    }

    /// <summary>
    /// Matches an <c>objc[pid]:</c> duplicate-class diagnostic line, capturing the
    /// two binary paths it names.
    /// </summary>
    /// <remarks>
    /// Platform scanners call this after removing their own log prefix.
    /// </remarks>
    [GeneratedRegex(@"^objc\[\d+\]: Class \S+ is implemented in both (?<first>.+?) \(0x[0-9a-fA-F]+\) and (?<second>.+?) \(0x[0-9a-fA-F]+\)")]
    private static partial Regex Pattern();

    /// <param name="line">One parsed diagnostic line.</param>
    /// <param name="firstBinary">The first binary path named in the warning.</param>
    /// <param name="secondBinary">The second binary path named in the warning.</param>
    public static bool TryParse(string line, out string firstBinary, out string secondBinary)
    {
        var match = Pattern().Match(line);
        // On a failed match these groups hold empty strings, so both outputs are empty whenever
        // this returns false.
        firstBinary = match.Groups["first"].Value;
        secondBinary = match.Groups["second"].Value;
        return match.Success;
    }
}
