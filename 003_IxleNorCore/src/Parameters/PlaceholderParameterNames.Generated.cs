namespace IxleNor.Core.Parameters;

/// <summary>
/// Recognises generic placeholder parameter names that vendors leave unnamed
/// when their plugin doesn't expose neighbouring parameter labels per slot.
/// Kontakt's sampler is the canonical case: unused slots emit names like
/// <c>#33</c>, <c>Param 4</c>, or <c>----</c>.
/// Filtering these out at ingest keeps the <c>parameter_names</c> dictionary
/// focused on names a human can act on.
/// </summary>
public static partial class PlaceholderParameterNames
{
    // Vendors observed leaving Kontakt's unused parameter slots unnamed.
    private static readonly HashSet<string> VendorsWithUnassignedSlots = new(StringComparer.OrdinalIgnoreCase)
    {
        "Native Instruments",
    };

    /// <summary>
    /// Any single match is enough, so the order of these patterns does not change the result.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex[] Patterns =
    [
        NumberedHash(),
        GenericParam(),
        DashesOnly(),
        MidiCc(),
    ];

    /// <summary>
    /// True for names that match a placeholder pattern AND the vendor is one
    /// known to leave Kontakt-style slots unnamed. Vendor gating prevents
    /// false positives against real product names that happen to look like
    /// these patterns.
    /// </summary>
    public static bool IsPlaceholder(string? name, string? vendor)
    {
        // The vendor gate runs first, so any name, even null or blank, is kept when the vendor is
        // not listed.
        if (!HasUnassignedSlots(vendor)) return false;
        // For a listed vendor, a missing or whitespace-only name counts as a placeholder.
        if (string.IsNullOrWhiteSpace(name)) return true;
        foreach (var pattern in Patterns)
            if (pattern.IsMatch(name)) return true;
        return false;
    }

    /// <summary>
    /// Vendor-only check: returns true when the vendor is one known to leave
    /// Kontakt-style plugin parameter slots unnamed.
    /// </summary>
    public static bool HasUnassignedSlots(string? vendor) =>
        !string.IsNullOrWhiteSpace(vendor) && VendorsWithUnassignedSlots.Contains(vendor.Trim());

    [System.Text.RegularExpressions.GeneratedRegex(@"^#\d+$")]
    private static partial System.Text.RegularExpressions.Regex NumberedHash();

    /// <summary>
    /// \s* accepts both "Param4" and "Param 4"; IgnoreCase also matches "PARAM 4".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^Param\s*\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex GenericParam();

    /// <summary>
    /// Matches any run of one or more dashes, from "-" to "----".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^-+$")]
    private static partial System.Text.RegularExpressions.Regex DashesOnly();

    /// <summary>
    /// Matches "CC 7" and "cc7".
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^CC\s*\d+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex MidiCc();
}
