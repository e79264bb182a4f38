using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IxleNor.Core.Plugins;
using IxleNor.Core.Plugins.Omnisphere;
using IxleNor.Runtime.Plugins.Spectrasonics;

namespace IxleNor.Runtime.Plugins.Omnisphere;

/// <summary>
/// Keeps Omnisphere's Multi configuration files matched to what the mapping file expects.
///
/// <para>
/// Both the default and the initial Multi are written, so Omnisphere opens with the mapping
/// whichever of the two it loads. See <see cref="OmnisphereMulti"/> for the format involved.
/// </para>
///
/// <para>
/// A file this app did not write may carry the user's own mappings, and writing overwrites
/// it. The user is asked first, and a copy is kept beside the original before it is replaced.
/// </para>
/// </summary>
public sealed class OmnisphereSetupProvider : IPluginSetupProvider
{
    private const string DefaultMultiFileName = "default multi.mlt_omn";
    private const string InitialMultiFileName = "initial multi.mlt_omn";

    private const string TemplateResource = "OmnisphereMulti/garrotia_host_automation.mlt_omn";
    private const string DefaultsDirectory = "Defaults";

    private readonly Action<string>? _log;
    private readonly string? _basePathOverride;

    public OmnisphereSetupProvider(Action<string>? log = null, string? basePathOverride = null)
    {
        _log = log;
        _basePathOverride = basePathOverride;
    }

    public string PluginName => "Omnisphere";

    public PluginMatch Match => new("Omnisphere", "Spectrasonics");

    public bool IsInstalled
    {
        get
        {
            string? basePath = BasePath;
            return basePath is not null && Directory.Exists(basePath);
        }
    }

    /// <summary>
    /// The state of Omnisphere's Multi files. The two files are written together against the
    /// same mapping file, so they normally agree; when they do not, the most cautious state
    /// of the two is the one to report.
    /// </summary>
    public PluginSetupState Inspect()
    {
        var states = ConfigurationPaths.Select(StateOf).ToList();
        // An empty list means no base path, reported as NotInstalled; otherwise the highest
        // Caution wins, so one KnownThirdParty file outweighs a current one beside it.
        return states.Count == 0 ? PluginSetupState.DoesNotExist : states.MaxBy(Caution);
    }

    public PluginSetupWriteResult Write(string appVersion, bool userConsented = false)
    {
        string[] paths = ConfigurationPaths;
        if (paths is not { Length: > 0 })
        {
            return PluginSetupWriteResult.Unsupported(
                "Omnisphere keeps its defaults in a folder that only exists on Windows and macOS");
        }

        // The first path, the default Multi, stands for the whole pair in every result, including
        // failures.
        string writtenPath = paths[0];

        try
        {
            PluginSetupState state = Inspect();

            // Consent is only asked when a file may hold someone else's mappings; NotInstalled and
            // Outdated go ahead without it.
            if (state is PluginSetupState.Unreadable or PluginSetupState.UserCustomised &&
                !userConsented)
            {
                return PluginSetupWriteResult.ConsentRequired(writtenPath, ConsentReason(state));
            }

            // Every file counts, not just the first one. Otherwise a file left on an older
            // stamp would never be brought up to date.
            if (state == PluginSetupState.WrittenByIxleNor &&
                paths.All(p => IsCurrent(p, appVersion)))
            {
                return PluginSetupWriteResult.AlreadyCurrent(writtenPath);
            }

            // Both files get this one string, so their stamps always match after a successful
            // write.
            string content = Stamped(appVersion);

            // Both paths share the Defaults folder, so creating it once covers the pair.
            Directory.CreateDirectory(Path.GetDirectoryName(writtenPath)!);

            // Every backup is taken before any file is written; a backup failure throws here, and
            // neither file has been touched yet.
            var backups = paths.Select(Backup).OfType<string>().ToList();

            foreach (string path in paths)
            {
                File.WriteAllText(path, content);
                _log?.Invoke($"Wrote Omnisphere Multi → {path}");
            }

            // Several backups are joined one per line, because the result carries a single backup
            // path.
            string? backupPath = backups.Count > 0 ? string.Join('\n', backups) : null;

            return PluginSetupWriteResult.Written(writtenPath, content, backupPath);
        }
        catch (UnauthorizedAccessException e)
        {
            string message =
                $"No permission to write {Path.GetDirectoryName(writtenPath)}: {e.Message}";
            _log?.Invoke(message);
            return PluginSetupWriteResult.Failed(writtenPath, message);
        }
        catch (Exception e)
        {
            _log?.Invoke($"Could not install the Omnisphere Multi: {e.Message}");
            return PluginSetupWriteResult.Failed(writtenPath, e.Message);
        }
    }

    private static string ConsentReason(PluginSetupState state) =>
        state == PluginSetupState.Unreadable
            ? "Omnisphere's Multi files could not be read, so Tallavik cannot tell whether they are yours."
            : "Omnisphere's Multi files carry MIDI mappings saved from Omnisphere itself, which may be for another control surface.";

    /// <summary>
    /// When two configurations disagree, the one that does not do the job decides what the user
    /// sees, so the report says that one rather than the one that looks right.
    /// </summary>
    private static int Caution(PluginSetupState state) => state switch
    {
        PluginSetupState.UserCustomised => 4,
        PluginSetupState.Unreadable => 3,
        PluginSetupState.DoesNotExist => 2,
        PluginSetupState.FactoryDefaults => 1,
        _ => 0,
    };

    private PluginSetupState StateOf(string path)
    {
        try
        {
            // A missing file counts as NotInstalled, not Unrecognised, so it never asks for
            // consent.
            return File.Exists(path)
                ? OmnisphereMulti.Classify(File.ReadAllText(path))
                : PluginSetupState.DoesNotExist;
        }
        catch (Exception e)
        {
            _log?.Invoke($"Could not read {path}: {e.Message}");
            return PluginSetupState.Unreadable;
        }
    }

    private bool IsCurrent(string path, string appVersion)
    {
        try
        {
            return File.Exists(path)
                && OmnisphereMulti.StampedVersion(File.ReadAllText(path)) == appVersion;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Copies the file aside before it is overwritten, beside the original with a timestamp.
    /// Returns the copy's path, or null when there was nothing to back up. Throws when the
    /// copy could not be made, so the original is not touched.
    /// </summary>
    private string? Backup(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        // A file this app wrote itself needs no copy; backing it up on every write would only
        // pile up identical copies.
        if (StateOf(path) == PluginSetupState.WrittenByIxleNor)
        {
            return null;
        }

        string directory = Path.GetDirectoryName(path)!;
        string name = Path.GetFileNameWithoutExtension(path);
        string extension = Path.GetExtension(path);

        // Second resolution, in UTC and invariant culture, so names sort by time whatever the
        // locale; Unused handles two backups in the same second.
        string stamp = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        string destination = Unused(Path.Combine(directory, $"{name}_{stamp}{extension}"));

        try
        {
            File.Copy(path, destination);
            _log?.Invoke($"Backed up {Path.GetFileName(path)} → {Path.GetFileName(destination)}");
            return destination;
        }
        catch (Exception e)
        {
            string message =
                $"Could not back up {Path.GetFileName(path)}, so it was left as it is: {e.Message}";
            _log?.Invoke(message);
            // Rethrown so that Write stops before any file is overwritten.
            throw new IOException(message, e);
        }
    }

    private static string Unused(string path)
    {
        if (!File.Exists(path))
        {
            return path;
        }

        string directory = Path.GetDirectoryName(path)!;
        string name = Path.GetFileNameWithoutExtension(path);
        string extension = Path.GetExtension(path);

        // Counts from 2 so the unsuffixed name reads as the first; for example "default
        // multi_20240101_120000.mlt_omn" is taken, so "_2" is tried next. The loop ends only when
        // a free name is found.
        for (int attempt = 2; ; attempt++)
        {
            string candidate = Path.Combine(directory, $"{name}_{attempt}{extension}");

            if (!File.Exists(candidate))
            {
                return candidate;
            }
        }
    }

    private static string Stamped(string appVersion) =>
        OmnisphereMulti.Stamp(Template(), appVersion, DateTime.UtcNow);

    /// <summary>
    /// The template ships as a manifest resource of this assembly.
    /// </summary>
    private static string Template()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();

        using Stream stream = assembly.GetManifestResourceStream(TemplateResource)
            ?? throw new FileNotFoundException(
                $"The Omnisphere Multi template is missing from {assembly.GetName().Name}");

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// The file Omnisphere reads its default configuration from, then its initial one. Both
    /// sit in the Defaults folder of the product folder; none are returned without one.
    /// </summary>
    private string[] ConfigurationPaths
    {
        get
        {
            string? basePath = BasePath;
            if (basePath is null)
            {
                return [];
            }

            return
            [
                Path.Combine(basePath, DefaultsDirectory, DefaultMultiFileName),
                Path.Combine(basePath, DefaultsDirectory, InitialMultiFileName),
            ];
        }
    }

    /// <summary>
    /// The override, when given, replaces the Steam lookup entirely.
    /// </summary>
    private string? BasePath => _basePathOverride ?? SpectrasonicsSteam.ProductFolder("Omnisphere");
}
