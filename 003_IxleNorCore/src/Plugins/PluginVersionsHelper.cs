using JetBrains.Annotations;
using System.Text.RegularExpressions;

namespace IxleNor.Core.Plugins;

/// <summary>
/// Helps handle plugin versions
/// </summary>
[PublicAPI]
public static partial class PluginVersionsHelper
{
    private const int VersionSegments = 4;

    [GeneratedRegex(@"^\d+", RegexOptions.Compiled)]
    private static partial Regex LeadingDigitsRegex();

    /// <summary>
    /// Normalizes full versions like "1.0" to "1.0.0.0"
    /// </summary>
    public static string NormalizeVersion(string version)
    {
        int[] normalized = ParseVersion(version);
        return string.Join(".", normalized);
    }

    /// <summary>
    /// Compares two versions. Returns:
    /// <para>&lt; 0 if versionA is lesser than B</para>
    /// <para>== 0 if both are equal</para>
    /// <para>&gt; 0 if versionA is greater than B</para>
    /// </summary>
    public static int Compare(string versionA, string versionB)
    {
        int[] a = ParseVersion(versionA);
        int[] b = ParseVersion(versionB);

        for (int i = 0; i < VersionSegments; i++)
        {
            // Segments are never negative, so this subtraction cannot overflow. The result is the
            // gap, not just the sign: "1.2" vs "1.5.1" returns -3.
            int diff = a[i] - b[i];
            if (diff != 0) return diff;
        }

        return 0;
    }

    /// <summary>
    /// Compares versions only by major.minor.patch segments (ignores mod number).
    /// </summary>
    public static int CompareMajorMinorPatch(string versionA, string versionB)
    {
        int[] a = ParseVersion(versionA);
        int[] b = ParseVersion(versionB);

        for (int i = 0; i < 3; i++)
        {
            int diff = a[i] - b[i];
            if (diff != 0) return diff;
        }

        return 0;
    }

    /// <summary>
    /// Returns true if versionA is strictly older than versionB
    /// </summary>
    public static bool IsOlderThan(string versionA, string versionB)
        => Compare(versionA, versionB) < 0;

    /// <summary>
    /// Returns true if both versions are equal
    /// </summary>
    public static bool AreEqual(string versionA, string versionB)
        => Compare(versionA, versionB) == 0;

    // ===== Private Helpers =====

    private static int[] ParseVersion(string version)
    {
        int[] segments = new int[VersionSegments]; // defaults to 0 for missing parts
        Regex digitRegex = LeadingDigitsRegex();
        // A null version throws here.
        string[] parts = version.Split('.');

        for (int i = 0; i < VersionSegments; i++)
        {
            if (i < parts.Length)
            {
                // Extract only leading digits — handles "5" and "5rc1" both → 5
                Match match = digitRegex.Match(parts[i]);
                // Only a leading digit run counts: "rc1" or an empty part (as in "1..2") becomes
                // 0. A run above int.MaxValue makes int.Parse throw OverflowException.
                segments[i] = match.Success ? int.Parse(match.Value) : 0;
            }
        }

        return segments;
    }
}
