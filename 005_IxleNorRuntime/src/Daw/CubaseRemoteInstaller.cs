using System.Reflection;
using System.Runtime.InteropServices;
using IxleNor.Core.Logging;
using IxleNor.Core.Platform;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// Copies Tallavik's Cubase MIDI Remote driver script into every Steinberg DAW that hosts these
/// scripts whenever that DAW is installed. The driver script lives under that DAW's own
/// <c>MIDI Remote/Driver Scripts/Local/Tallavik/Tallavik/</c> folder and is loaded by the DAW
/// when it next starts.
/// <para>
/// The <c>Local</c> folder is used because it stays writable for the DAW.
/// See https://steinbergmedia.github.io/midiremote_api_doc/file_locations/.
/// </para>
/// </summary>
public class CubaseRemoteInstaller : IDocumentsScriptInstaller {
    private const string ResourcePrefix = "CubaseScript/";

    // The Steinberg DAWs whose Documents/Steinberg/<name> folder receives the driver script.
    private static readonly string[] SteinbergDawFolders = [
        "Cubase",
        "Nuendo",
    ];

    // Single source so the per-DAW log lines can't drift out of sync if this ever changes.
    private const string ScriptFileName = "Tallavik_Tallavik.js";
    private const string VendorFolderName = "Tallavik";
    private const string ModelFolderName = "Tallavik";

    private const string VersionPrefix = "// Version: ";

    // The driver's previous install site, a model folder separate from the one it ships in now.
    private const string LegacyVendorFolderName = VendorFolderName;
    private const string LegacyModelFolderName = "Garrotia";
    private const string LegacyScriptFileName = "Tallavik_Garrotia.js";

    // The assembly holding the embedded driver script.
    private static readonly Assembly ResourceAssembly = typeof(CubaseRemoteInstaller).Assembly;

    // DAWs the last EnsureInstalled() pass had to skip because the driver's Documents destination
    // is off-limits (see PrivacyRefusal). Volatile: EnsureInstalled runs on background threads.
    private volatile IReadOnlyList<string> _refusedDaws = [];

    /// <summary>
    /// Reflects only the last EnsureInstalled or RetryRefused pass; each pass replaces the list
    /// whole, so readers never see a half-built one.
    /// </summary>
    public IReadOnlyList<string> RefusedDaws => _refusedDaws;
    public bool IsRefused => _refusedDaws.Count > 0;

    /// <summary>
    /// Returns true when at least one Steinberg DAW received the driver; refused DAWs and failures
    /// both leave it false for that DAW.
    /// </summary>
    public bool EnsureInstalled(Action<string>? log = null) {
        var resource = GetScriptResourceName();
        if (resource == null) {
            if (log != null) {
                log("Cubase driver resource not embedded — skipping install");
            }

            return false;
        }

        var anyInstalled = false;
        // Built locally and published in one assignment after the loop, so other threads never
        // observe a partially filled list.
        var refused = new List<string>();
        foreach (var daw in SteinbergDawFolders) {
            var localPath = GetDriverScriptsLocalPath(daw);
            if (localPath == null) {
                if (log != null) {
                    log($"{daw} not found — skipping");
                }

                continue;
            }

            try {
                Install(resource, daw, localPath, log);
                anyInstalled = true;
            } catch (Exception e) when (PrivacyRefusal.Is(e) && DocumentsFolder.IsWithheld()) {
                // Not a failure: macOS privacy controls withhold Documents, and the driver already on
                // disk stays in place untouched. The DAW is recorded for RetryRefused().
                refused.Add(daw);
                if (log != null) {
                    log($"{daw} driver install refused: macOS privacy controls deny access to the Documents folder — the driver already on disk (if any) stays in use");
                }
            } catch (Exception e) {
                if (log != null) {
                    log($"{daw} driver install failed: {ExceptionSummary.Of(e)}");
                }
            }
        }

        // A pass with no refusals clears the list, which ends any pending retry.
        _refusedDaws = refused;
        return anyInstalled;
    }

    /// <summary>
    /// Returns true while any DAW is still refused. A DAW that now fails for another reason, or is
    /// no longer found, drops off the list and is not retried again.
    /// </summary>
    public bool RetryRefused(Action<string>? log = null) {
        var refused = _refusedDaws;
        if (refused.Count == 0) {
            return false;
        }

        var resource = GetScriptResourceName();
        if (resource == null) {
            return false;
        }

        var stillRefused = new List<string>();
        foreach (var daw in refused) {
            var localPath = GetDriverScriptsLocalPath(daw);
            if (localPath == null) {
                continue;
            }

            try {
                Install(resource, daw, localPath, log);
            } catch (Exception e) when (PrivacyRefusal.Is(e) && DocumentsFolder.IsWithheld()) {
                // Only refusals are kept; successes and other failures leave the retry list.
                stillRefused.Add(daw);
            } catch (Exception e) {
                if (log != null) {
                    log($"{daw} driver install failed: {ExceptionSummary.Of(e)}");
                }
            }
        }

        _refusedDaws = stillRefused;
        return stillRefused.Count > 0;
    }

    /// <summary>
    /// The new script is written before any old copies are deleted, so a failed write leaves the
    /// existing driver in place.
    /// </summary>
    private static void Install(string resource, string daw, string localPath, Action<string>? log) {
        var vendorDir = Path.Combine(localPath, VendorFolderName, ModelFolderName);
        Directory.CreateDirectory(vendorDir);
        CopyScript(resource, Path.Combine(vendorDir, ScriptFileName));
        // A copy sitting directly in the vendor folder, outside the model folder, is removed so
        // only the model-folder copy remains.
        var vendorLevelScript = Path.Combine(localPath, VendorFolderName, ScriptFileName);
        if (File.Exists(vendorLevelScript)) {
            File.Delete(vendorLevelScript);
        }

        if (log != null) {
            log($"Installed {daw} driver v{GetEmbeddedVersion()} (loaded when {daw} next starts) → {LoggablePath.Of(vendorDir)}");
        }

        // Runs only after a successful install, so the legacy driver is never removed while the
        // new one is absent.
        RemoveLegacyDrivers(localPath, log);
    }

    /// <summary>
    /// Removes the driver's superseded install site (the legacy model folder's script), then the
    /// model and vendor folders if they are left empty. Best-effort: anything that cannot be
    /// deleted stays where it is.
    /// </summary>
    private static void RemoveLegacyDrivers(string localPath, Action<string>? log) {
        var vendorDir = Path.Combine(localPath, LegacyVendorFolderName);
        var modelDir = Path.Combine(vendorDir, LegacyModelFolderName);
        var legacyScript = Path.Combine(modelDir, LegacyScriptFileName);
        if (!File.Exists(legacyScript)) {
            return;
        }

        try {
            File.Delete(legacyScript);
            if (log != null) {
                log($"Removed legacy NODE driver: {legacyScript}");
            }

            // Order matters: the model folder must go first or the vendor folder is never empty.
            // The vendor folder is shared with the current driver, so it survives while that
            // exists.
            DeleteIfEmpty(modelDir);
            DeleteIfEmpty(vendorDir);
        } catch (Exception e) {
            if (log != null) {
                log($"Could not remove legacy NODE driver '{legacyScript}': {ExceptionSummary.Of(e)}");
            }
        }
    }

    private static void DeleteIfEmpty(string dir) {
        if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0) {
            Directory.Delete(dir);
        }
    }

    private static string? GetDriverScriptsLocalPath(string daw) {
        var documents = DocumentsFolder.Path();
        if (documents == null) {
            return null;
        }

        var dawDirectory = Path.Combine(documents, "Steinberg", daw);
        // On macOS, presence is judged from Preferences, not Documents, so a withheld Documents
        // folder still yields a path and the install attempt surfaces the refusal.
        var isPresent = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            // On macOS the DAW counts as installed only when its preferences exist; elsewhere its
            // Documents folder decides.
            ? HasRunOnMac(daw)
            : Directory.Exists(dawDirectory);
        if (!isPresent) {
            return null;
        }

        return Path.Combine(dawDirectory, "MIDI Remote", "Driver Scripts", "Local");
    }

    // True when ~/Library/Preferences holds a folder named after the DAW, written once it has run.
    private static bool HasRunOnMac(string daw) {
        var preferences = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Library",
            "Preferences");
        try {
            // Matches folders such as "Cubase 13 ..." by the DAW name followed by a space; a
            // folder named exactly after the DAW does not match.
            return Directory.EnumerateDirectories(preferences, $"{daw} *").Any();
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return false;
        }
    }

    /// <summary>
    /// The newest write timestamp among the installed driver scripts, across every Steinberg DAW
    /// that hosts them. Null when nothing has been installed yet.
    /// </summary>
    public static DateTime? GetInstalledChangeTimeUtc() =>
        DawScriptFile.NewestWriteTimeUtc(InstalledScriptPaths());

    /// <summary>
    /// Includes paths whose files may not exist; NewestWriteTimeUtc skips those.
    /// </summary>
    private static IEnumerable<string> InstalledScriptPaths() =>
        SteinbergDawFolders
            .Select(GetDriverScriptsLocalPath)
            .OfType<string>()
            .Select(localPath => Path.Combine(localPath, VendorFolderName, ModelFolderName, ScriptFileName));

    public static string GetEmbeddedVersion() {
        // The driver script's own "// Version: " header line is the version source.
        var resource = GetScriptResourceName();
        if (resource == null) {
            return "0.0.0";
        }

        using var resourceStream = ResourceAssembly.GetManifestResourceStream(resource);
        if (resourceStream == null) {
            return "0.0.0";
        }

        using var reader = new StreamReader(resourceStream);
        var firstLine = reader.ReadLine() ?? "";
        // Everything after the prefix, trimmed, is the version; any other first line yields
        // "0.0.0".
        return firstLine.StartsWith(VersionPrefix) ? firstLine[VersionPrefix.Length..].Trim() : "0.0.0";
    }

    private static string? GetScriptResourceName() =>
        ResourceAssembly.GetManifestResourceNames().FirstOrDefault(r => r.StartsWith(ResourcePrefix) && r.EndsWith(".js"));

    private static void CopyScript(string resource, string targetPath) {
        using var resourceStream = ResourceAssembly.GetManifestResourceStream(resource)
                                   ?? throw new InvalidOperationException(
                                       $"Embedded driver resource '{resource}' could not be opened");
        DawScriptFile.WriteIfChanged(targetPath, resourceStream);
    }
}
