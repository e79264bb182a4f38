/*
 * Finds a version string for a discovered plugin from whichever source is present: an Info.plist,
 * a moduleinfo.json, a Universal Audio manifest, or the Windows version resource of a file. Each
 * public method works independently and returns null instead of throwing when its source is
 * missing or unreadable. TryGetVersionFromWindowsBinary chains the sources. It first reads the
 * path itself if it is a file. It then finds the enclosing .vst3 bundle and tries that bundle's
 * manifest and then its moduleinfo.json. Last, when the path is a directory, it reads the first
 * library found inside it.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Xml;

namespace IxleNor.PluginScanner.Discovery;

/// <summary>
/// Binary / metadata version extraction for discovered plugins.
/// </summary>
public static class PluginFileVersionHelper
{
    /// <summary>
    /// Parses <c>Contents/Info.plist</c> for <c>CFBundleShortVersionString</c> (preferred) or <c>CFBundleVersion</c>.
    /// </summary>
    public static string? TryGetVersionFromInfoPlist(string vst3Dir)
    {
        var plist = Path.Combine(vst3Dir, "Contents", "Info.plist");
        if (!File.Exists(plist))
            return null;

        try
        {
            // With a null resolver, the external DTD named in the plist DOCTYPE is not fetched
            // while loading.
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(plist);
            // The root element must be plist with a dict child, and only the first such dict is
            // read.
            var dictNode = doc.DocumentElement?.SelectSingleNode("/plist/dict");
            if (dictNode == null)
                return null;

            var map = PlistDictToMap(dictNode);
            // The short version is preferred and cut at the first space, so "1.2.3 (456)" becomes
            // "1.2.3".
            if (map.TryGetValue("CFBundleShortVersionString", out var shortVer)
                && !string.IsNullOrWhiteSpace(shortVer))
                return shortVer.Trim().Split(' ')[0];

            if (map.TryGetValue("CFBundleVersion", out var bundleVer)
                && !string.IsNullOrWhiteSpace(bundleVer))
                return bundleVer.Trim().Split(' ')[0];
        }
        catch
        {
            // ignore
        }

        return null;
    }

    /// <summary>Reads <c>Contents/moduleinfo.json</c> (or bundle root) for a <c>version</c> field.</summary>
    public static string? TryGetVersionFromModuleInfo(string vst3Dir)
    {
        var paths = new[]
        {
            Path.Combine(vst3Dir, "Contents", "moduleinfo.json"),
            Path.Combine(vst3Dir, "moduleinfo.json"),
        };

        // The Contents copy wins when both files exist, even if it has no version field, because
        // the root copy is then never opened.
        var jsonPath = paths.FirstOrDefault(File.Exists);
        if (jsonPath == null)
            return null;

        try
        {
            using var stream = File.OpenRead(jsonPath);
            using var doc = JsonDocument.Parse(stream, new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
            });

            var root = doc.RootElement;
            // TryJsonString matches names case-insensitively, so a version property of any casing
            // is tried before pluginVersion.
            var rawVer = TryJsonString(root, "version")
                ?? TryJsonString(root, "Version")
                ?? TryJsonString(root, "pluginVersion")
                ?? TryJsonString(root, "PluginVersion");
            // This value is returned untrimmed, and a JSON number such as 1.5 arrives as the text
            // "1.5".
            if (!string.IsNullOrWhiteSpace(rawVer))
                return rawVer;

            if (root.TryGetProperty("FactoryInfo", out var info))
            {
                var rawFromFactory = TryJsonString(info, "Version") ?? TryJsonString(info, "version");
                if (!string.IsNullOrWhiteSpace(rawFromFactory))
                    return rawFromFactory;
            }
        }
        catch
        {
            // ignore
        }

        return null;
    }

    /// <summary>
    /// Uses native library / executable file version (VERSIONINFO), bundle manifests, or the first
    /// native library found inside a bundle directory.
    /// </summary>
    public static string? TryGetVersionFromWindowsBinary(string vst3Path)
    {
        try
        {
            if (File.Exists(vst3Path))
            {
                // FileVersion is preferred, and ProductVersion is read only when FileVersion is
                // blank.
                var fileInfo = FileVersionInfo.GetVersionInfo(vst3Path);
                var fromPeFile = FirstNonEmpty(fileInfo.FileVersion, fileInfo.ProductVersion);
                if (!string.IsNullOrWhiteSpace(fromPeFile))
                    return fromPeFile.Trim();
            }

            var dir = vst3Path;
            // When the path is a file, the bundle search starts at its containing directory. When
            // it is a directory, the search starts at that directory itself.
            var bundleRoot = GetBundleRootForPath(dir);
            if (bundleRoot != null)
            {
                var uadxManifest = TryGetVersionFromUadxManifest(bundleRoot);
                if (!string.IsNullOrWhiteSpace(uadxManifest))
                    return uadxManifest;

                var moduleInfoVersion = TryGetVersionFromModuleInfo(bundleRoot);
                if (!string.IsNullOrWhiteSpace(moduleInfoVersion))
                    return moduleInfoVersion;
            }

            if (Directory.Exists(vst3Path))
            {
                // The search is recursive and takes the first .dll or .vst3 file in enumeration
                // order, which is not sorted. Any enumeration failure lands in the catch and
                // yields null.
                var nativeLib = Directory.EnumerateFiles(vst3Path, "*.*", SearchOption.AllDirectories)
                    .FirstOrDefault(p =>
                    {
                        var ext = Path.GetExtension(p).ToLowerInvariant();
                        return ext == ".dll" || ext == ".vst3";
                    });
                if (nativeLib != null)
                {
                    var libInfo = FileVersionInfo.GetVersionInfo(nativeLib);
                    var raw = FirstNonEmpty(libInfo.FileVersion, libInfo.ProductVersion);
                    if (!string.IsNullOrWhiteSpace(raw))
                        return raw.Trim();
                }
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    private static string? GetBundleRootForPath(string path)
    {
        // A path that does not exist as a file is treated as a directory. A drive root has no
        // parent directory, so it yields null.
        var dir = File.Exists(path) ? Path.GetDirectoryName(path) : path;
        if (string.IsNullOrEmpty(dir))
            return null;

        // The walk goes up through every ancestor. For example, the file
        // Foo.vst3\Contents\x86_64-win\Foo.vst3 starts at x86_64-win and climbs to the outer
        // Foo.vst3, which is returned.
        for (var di = new DirectoryInfo(dir); di != null; di = di.Parent)
        {
            if (di.Extension.Equals(".vst3", StringComparison.OrdinalIgnoreCase))
                return di.FullName;
        }

        return null;
    }

    private static Dictionary<string, string> PlistDictToMap(XmlNode dictNode)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        var children = dictNode.ChildNodes;
        // The loop stops one short of the end so that children[i + 1] stays in range. Each value
        // is taken to be the very next child node after its key.
        for (var i = 0; i < children.Count - 1; i++)
        {
            var keyNode = children[i];
            if (!string.Equals(keyNode.Name, "key", StringComparison.OrdinalIgnoreCase))
                continue;
            var valueNode = children[i + 1];
            var key = keyNode.InnerText ?? "";
            // Every value type becomes text, with booleans as "true" or "false". Nested dict or
            // array nodes yield their concatenated inner text.
            var value = valueNode.Name switch
            {
                "string" => valueNode.InnerText ?? "",
                "integer" => valueNode.InnerText ?? "",
                "real" => valueNode.InnerText ?? "",
                "true" => "true",
                "false" => "false",
                _ => valueNode.InnerText ?? ""
            };
            // When keys repeat, the first one wins.
            if (!map.ContainsKey(key))
                map[key] = value;
            // This step skips the value node that was just consumed, so it is never checked as a
            // key.
            i++;
        }
        return map;
    }

    private static string? TryJsonString(JsonElement obj, string name)
    {
        if (obj.ValueKind != JsonValueKind.Object)
            return null;

        foreach (var prop in obj.EnumerateObject())
        {
            // The first property with a matching name and a string or number value is returned. A
            // match of any other kind is skipped and the scan goes on.
            if (!string.Equals(prop.Name, name, StringComparison.OrdinalIgnoreCase))
                continue;

            if (prop.Value.ValueKind == JsonValueKind.String)
                return prop.Value.GetString();
            // GetRawText keeps the number exactly as written, so 2.10 stays "2.10".
            if (prop.Value.ValueKind == JsonValueKind.Number)
                return prop.Value.GetRawText();
        }

        return null;
    }

    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            // Whitespace-only values are skipped. The chosen value comes back untrimmed, so
            // callers trim it.
            if (!string.IsNullOrWhiteSpace(value))
                return value;
        }

        return null;
    }

    /// <summary>
    /// Universal Audio .vst3 bundles ship a manifest at Contents/Resources/manifest.json that
    /// lists exact module versions under algo_manifest.
    /// </summary>
    private static string? TryGetVersionFromUadxManifest(string bundleRoot)
    {
        var manifestPath = Path.Combine(bundleRoot, "Contents", "Resources", "manifest.json");
        if (!File.Exists(manifestPath))
            return null;

        try
        {
            using var stream = File.OpenRead(manifestPath);
            using var doc = JsonDocument.Parse(stream);

            if (doc.RootElement.TryGetProperty("algo_manifest", out var algoManifest))
            {
                // The first algorithm entry in document order with a non-blank string version
                // wins. If algo_manifest or an entry is not an object, this throws into the catch,
                // and the top-level version is never tried.
                foreach (var algo in algoManifest.EnumerateObject())
                {
                    if (algo.Value.TryGetProperty("version", out var versionEl)
                        && versionEl.ValueKind == JsonValueKind.String)
                    {
                        var ver = versionEl.GetString();
                        if (!string.IsNullOrWhiteSpace(ver))
                            return ver.Trim();
                    }
                }
            }

            // The top-level version field is the fallback when no algorithm entry supplies one.
            if (doc.RootElement.TryGetProperty("version", out var topVersion)
                && topVersion.ValueKind == JsonValueKind.String)
            {
                var ver = topVersion.GetString();
                if (!string.IsNullOrWhiteSpace(ver))
                    return ver.Trim();
            }
        }
        catch { /* ignore */ }

        return null;
    }
}
