namespace IxleNor.Core.Plugins;

/// <summary>
/// A plugin-matching rule: a plugin's name must contain <c>NamePattern</c>
/// and its vendor must contain <c>VendorPattern</c>, both matched
/// case-insensitively. An empty pattern matches nothing — it's an unset
/// pattern, not a wildcard.
/// </summary>
public readonly record struct PluginMatch(string NamePattern, string VendorPattern)
{
    public bool Matches(Plugin plugin) => Matches(plugin.Name, plugin.Vendor);

    public bool Matches(string name, string vendor) =>
        Contains(name, NamePattern) && Contains(vendor, VendorPattern);

    /// <summary>
    /// An empty pattern or a null value never matches, so PluginMatch with one empty pattern
    /// rejects every plugin.
    /// </summary>
    private static bool Contains(string value, string pattern) =>
        !string.IsNullOrEmpty(pattern) && value != null &&
        value.Contains(pattern, StringComparison.OrdinalIgnoreCase);
}
