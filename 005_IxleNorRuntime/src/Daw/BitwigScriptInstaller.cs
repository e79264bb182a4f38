using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using IxleNor.Core.Logging;
using IxleNor.Core.Platform;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// Copies Tallavik's Bitwig controller script into Bitwig Studio's "Controller Scripts" folder
/// whenever Bitwig is installed. Bitwig loads controller scripts from
/// ~/Documents/Bitwig Studio/Controller Scripts/<vendor>/, so the script ships as a single
/// file, copied verbatim to ~/Documents/Bitwig Studio/Controller Scripts/Tallavik/Tallavik.control.js.
/// <para>
/// When macOS privacy controls withhold the Documents folder, <see cref="EnsureInstalled"/> records
/// a refusal (<see cref="RefusedDaws"/> carries <c>"Bitwig Studio"</c>) and returns rather than
/// throwing, so the caller can try again later via <see cref="RetryRefused"/>.
/// </para>
/// </summary>
public partial class BitwigScriptInstaller : IDocumentsScriptInstaller {
    private const string DawName = "Bitwig Studio";
    private const string ResourceName = "BitwigScript/Tallavik.control.js";
    private const string FolderName = "Tallavik";
    private const string ScriptFileName = "Tallavik.control.js";
    // The assembly holding the embedded script.
    private static readonly Assembly ResourceAssembly = typeof(BitwigScriptInstaller).Assembly;

    // Volatile for the same reason as CubaseRemoteInstaller's _refusedDaws: EnsureInstalled and
    // RetryRefused may run on different background threads.
    private volatile bool _refused;

    /// <summary>
    /// The refusal is all-or-nothing here, so the list holds either the one DAW name or nothing.
    /// </summary>
    public IReadOnlyList<string> RefusedDaws => _refused ? [DawName] : [];
    public bool IsRefused => _refused;

    /// <summary>
    /// Returns whether the script was written this pass; a refusal returns false but is remembered
    /// for RetryRefused rather than logged as a failure.
    /// </summary>
    public bool EnsureInstalled(Action<string>? log = null) {
        var installed = Install(log, out var refused);
        _refused = refused;
        if (refused && log != null) {
            log("Bitwig Studio script install refused: macOS privacy controls deny access to the Documents folder — the script already on disk (if any) stays in use");
        }
        return installed;
    }

    /// <summary>
    /// Returns true while access is still refused, not whether the install succeeded, so a caller
    /// can keep retrying until it turns false.
    /// </summary>
    public bool RetryRefused(Action<string>? log = null) {
        if (!_refused) {
            return false;
        }
        // The install result is ignored; only the refusal state matters to the retry loop.
        Install(log, out var refused);
        _refused = refused;
        return refused;
    }

    /// <summary>
    /// Never throws: every failure becomes a log line and false, and refused is set only when macOS
    /// is withholding Documents.
    /// </summary>
    private static bool Install(Action<string>? log, out bool refused) {
        refused = false;
        var bitwigRoot = BitwigRoot();
        if (bitwigRoot == null) {
            if (log != null) {
                log("Bitwig Studio not found — skipping");
            }

            return false;
        }

        try {
            if (!Directory.Exists(bitwigRoot)) {
                // A missing Bitwig folder on macOS may just be the Documents folder being withheld.
                refused = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && DocumentsFolder.IsWithheld();
                if (!refused && log != null) {
                    log("Bitwig Studio not found — skipping");
                }

                return false;
            }

            using var resourceStream = ResourceAssembly.GetManifestResourceStream(ResourceName) ?? throw new InvalidOperationException($"Embedded resource '{ResourceName}' is missing");
            {
                var dest = Path.Combine(bitwigRoot, "Controller Scripts", FolderName);
                Directory.CreateDirectory(dest);
                // An identical script already on disk is left untouched, so re-running after each
                // start does not bump its timestamps.
                DawScriptFile.WriteIfChanged(Path.Combine(dest, ScriptFileName), resourceStream);
                if (log != null) {
                    log($"Installed Bitwig script v{GetEmbeddedVersion()} → {LoggablePath.Of(dest)}");
                }

                return true;
            }
        } catch (Exception e) when (PrivacyRefusal.Is(e) && DocumentsFolder.IsWithheld()) {
            refused = true;
            return false;
        } catch (Exception e) {
            if (log != null) {
                log($"Bitwig script install failed: {ExceptionSummary.Of(e)}");
            }

            return false;
        }
    }

    /// <summary>
    /// The installed script's creation time in UTC. Null when Bitwig is not found or nothing has
    /// been installed yet.
    /// </summary>
    public static DateTime? GetInstalledCreationTimeUtc() {
        var bitwigRoot = BitwigRoot();
        if (bitwigRoot == null) {
            return null;
        }

        var target = Path.Combine(bitwigRoot, "Controller Scripts", FolderName, ScriptFileName);
        // Creation time rather than last write time, so an unchanged rewrite skipped by
        // WriteIfChanged does not move it.
        return File.Exists(target) ? File.GetCreationTimeUtc(target) : null;
    }

    public static string GetEmbeddedVersion() {
        using var resourceStream = ResourceAssembly.GetManifestResourceStream(ResourceName);
        if (resourceStream == null) {
            // "0.0.0" stands for both a missing resource and a first line without the version
            // assignment.
            return "0.0.0";
        }

        using var reader = new StreamReader(resourceStream);
        var firstLine = reader.ReadLine() ?? "";
        var match = VersionLine().Match(firstLine);
        return match.Success ? match.Groups[1].Value : "0.0.0";
    }

    private static string? BitwigRoot() {
        // On macOS, Bitwig counts as installed only once it has run; elsewhere the
        // ~/Documents/Bitwig Studio folder decides.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && !HasRunOnMac()) {
            return null;
        }

        return DocumentsFolder.Path() is { } documents ? Path.Combine(documents, DawName) : null;
    }

    // Bitwig's own folder under ~/Library/Application Support, present once it has run on a Mac.
    private static bool HasRunOnMac() {
        ReadOnlySpan<string> parts = [Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Bitwig", DawName];
        return Directory.Exists(Path.Combine(parts));
    }

    /// <summary>
    /// Anchored to the start of the line and matched against the first line only, so the version
    /// assignment must be the script's opening line.
    /// </summary>
    [GeneratedRegex(@"^var SCRIPT_VERSION = ""([^""]+)"";")]
    private static partial Regex VersionLine();
}
