using System.Collections.Generic;
using System.Linq;
using IxleNor.Core.Plugins;

namespace IxleNor.Core.Sync;

/// <summary>
/// The canonical natural key a plugin is known by on the cloud — shared by library sync
/// (<c>POST /api/plugins/sync</c>, which upserts the catalogue on it) and usage telemetry
/// (<c>POST /api/usage/events/bulk</c>, which resolves each event's plugin on it).
/// The two are deliberately one payload, so a usage event carries the exact key library sync
/// upserted the plugin under.
/// </summary>
public static class CloudPluginIdentity
{
    // Versions with fewer segments than this get a trailing "0" segment appended.
    private const int CatalogueVersionSegments = 4;

    /// <summary>
    /// The canonical key payload (<c>name/vendor/version/bundleName/pluginFormat</c>) shared by
    /// <c>POST /api/plugins/sync</c> and <c>POST /api/usage/events/bulk</c>.
    /// </summary>
    public static Dictionary<string, object> Payload(string name, string vendor, string version,
        string bundleName, PluginFormat format)
    {
        // Name, vendor and version are trimmed unguarded, so a null there throws, while a blank
        // bundle name goes out as null. The format is sent as its integer value, so the enum
        // numbering is part of the key.
        return new Dictionary<string, object>
        {
            ["name"] = name.Trim(),
            ["vendor"] = vendor.Trim(),
            ["version"] = CatalogueVersion(version.Trim()),
            ["bundleName"] = NormalizeBundleName(bundleName),
            ["pluginFormat"] = (int)format,
        };
    }

    /// <summary>The <see cref="CloudPluginKey"/> for these natural-key fields — name/vendor/version
    /// trimmed and the version run through <see cref="CatalogueVersion"/>, exactly as
    /// <see cref="Payload"/> sends them.</summary>
    public static CloudPluginKey Key(string name, string vendor, string version,
        string bundleName, PluginFormat format)
    {
        // Built from the payload so the key can never differ from what sync and telemetry send.
        var payload = Payload(name, vendor, version, bundleName, format);
        return new CloudPluginKey(
            (string)payload["name"],
            (string)payload["vendor"],
            (string)payload["version"],
            (string)payload["bundleName"],
            format);
    }

    public static CloudPluginKey Key(Plugin plugin)
        => Key(plugin.Name, plugin.Vendor, plugin.Version, plugin.BundleName, plugin.Format);

    public static Dictionary<string, object> Payload(Plugin plugin)
        => Payload(plugin.Name, plugin.Vendor, plugin.Version, plugin.BundleName, plugin.Format);

    /// <summary>The bundle name as the cloud keys it — normalised to null when blank/whitespace,
    /// so local bundle names that differ only by surrounding whitespace still
    /// resolve to the same catalogue row.</summary>
    public static string NormalizeBundleName(string bundleName) =>
        string.IsNullOrWhiteSpace(bundleName) ? null : bundleName.Trim();

    /// <summary>True when a key carries enough to be a meaningful match — both name and vendor
    /// present. A catalogue row (or event) lacking either can't be identified on them.</summary>
    public static bool IsMatchable(CloudPluginKey key)
        => !string.IsNullOrWhiteSpace(key.Name) && !string.IsNullOrWhiteSpace(key.Vendor);

    /// <summary>
    /// Appends exactly one segment rather than padding to four: "1.2" gives "1.2.0", "1" gives
    /// "1.0", and "1.2.3.4.5" stays unchanged.
    /// </summary>
    public static string CatalogueVersion(string version)
    {
        // Null and empty pass through unchanged; without this, empty would become ".0".
        if (string.IsNullOrEmpty(version)) return version;

        var segments = version.Split('.');
        return segments.Length >= CatalogueVersionSegments
            ? version
            : string.Join('.', segments.Append("0"));
    }
}
