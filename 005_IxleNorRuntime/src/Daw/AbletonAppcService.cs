using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using IxleNor.Core.Logging;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// Reads and writes the <c>.appc</c> configuration Live keeps for a plug-in.
///
/// <para>
/// Live reads this file to know what the parameters of a device mean. See
/// <see cref="AbletonPluginConfiguration"/> for its contents.
/// </para>
///
/// <para>
/// A file this app wrote is copied to a <c>.bak</c> before it is replaced. Any other file is
/// archived beside it under a timestamped name first, and left in place when that fails.
/// </para>
/// </summary>
public sealed class AbletonAppcService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string? _userLibraryPath;
    private readonly Action<string>? _log;

    public AbletonAppcService(string? userLibraryPath = null, Action<string>? log = null)
    {
        _userLibraryPath = userLibraryPath;
        _log = log;
    }

    public bool IsLibraryAvailable => AbletonUserLibrary.IsAvailable(_userLibraryPath);

    /// <summary>
    /// Where this application writes <paramref name="plugin"/>'s configuration, or null when
    /// Live's User Library is not present here. <see cref="Installed"/> reads the same path.
    /// </summary>
    public string? PathFor(Plugin plugin) => AbletonUserLibrary.AppcPath(
        _userLibraryPath, plugin.Vendor, plugin.Name, plugin.Format == PluginFormat.Vst3);

    /// <summary>
    /// The configuration Live has for <paramref name="plugin"/>, or null when there is none —
    /// whichever application wrote it. Also null for formats Live reads no configuration for.
    /// </summary>
    public AbletonPluginConfiguration? Installed(Plugin plugin)
    {
        if (!AbletonPluginConfiguration.SupportsConfiguration(plugin.Format))
        {
            return null;
        }

        string? path = PathFor(plugin);

        if (path is null || !File.Exists(path))
        {
            return null;
        }

        return Parse(path);
    }

    /// <summary>
    /// The <b>current</b> configuration — one against a different version of the plug-in is
    /// treated as absent, because its indices and names may no longer mean what it says.
    /// Every other reader that wants the mapping asks this, so a version change cannot be
    /// honoured in one place and missed in another.
    /// </summary>
    public AbletonPluginConfiguration? Read(Plugin plugin)
    {
        AbletonPluginConfiguration? configuration = Installed(plugin);

        if (configuration is null)
        {
            return null;
        }

        // A configuration with no recorded plug-in version is accepted for any installed version.
        if (!string.IsNullOrEmpty(configuration.PluginVersion)
            && configuration.PluginVersion != plugin.Version)
        {
            _log?.Invoke($"Plug-in configuration for '{plugin.Name}' was written for version {configuration.PluginVersion} but {plugin.Version} is installed — ignoring it");
            return null;
        }

        return configuration;
    }

    public AppcWriteResult Write(
        Plugin plugin,
        IReadOnlyList<Parameter> parameters,
        string appVersion)
    {
        if (!AbletonPluginConfiguration.SupportsConfiguration(plugin.Format))
        {
            return AppcWriteResult.Unsupported($"Live reads no configuration for {plugin.Format} devices");
        }

        string? path = PathFor(plugin);

        if (path is null)
        {
            return AppcWriteResult.Unsupported("Ableton's User Library is not present on this machine");
        }

        AppcBuildResult built = AbletonPluginConfiguration.Create(plugin, parameters, appVersion);

        // A configuration with no parameters gives Live nothing to map, so nothing is written and
        // any existing file is left as it is.
        if (built.ParameterCount == 0)
        {
            return AppcWriteResult.Unsupported($"None of '{plugin.Name}'s parameters carry a plug-in parameter id");
        }

        try
        {
            // Serialised before the backup, so a serialisation error leaves the disk untouched.
            string content = JsonSerializer.Serialize(built.Configuration, JsonOptions);

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            BackupOutcome backup = Backup(path);

            // Never overwrite a configuration that could not be preserved: a failure after
            // the write leaves Live holding the final path, with no source left to restore.
            if (!backup.MayOverwrite)
            {
                return AppcWriteResult.Failed(path, BackupRefused(path, backup));
            }

            File.WriteAllText(path, content);

            _log?.Invoke($"Wrote plug-in configuration for '{plugin.Name}' " +
                $"({built.ParameterCount} parameters) → {LoggablePath.Of(path)}");

            if (built.DroppedForSpace > 0)
            {
                _log?.Invoke($"'{plugin.Name}'s profile maps {built.DroppedForSpace} parameters more than " +
                    "Live can expose — those are unreachable until the profile is trimmed");
            }

            return AppcWriteResult.Written(path, content, backup.Path, built.DroppedForSpace);
        }
        catch (Exception e)
        {
            string message = ExceptionSummary.Of(e);
            _log?.Invoke($"Could not write plug-in configuration for '{plugin.Name}': {message}");
            return AppcWriteResult.Failed(path, message);
        }
    }

    private AbletonPluginConfiguration? Parse(string path)
    {
        try
        {
            AbletonPluginConfiguration? loaded = JsonSerializer.Deserialize<AbletonPluginConfiguration>(File.ReadAllText(path));

            // A file with no groups is treated as absent, the same as one that failed to parse.
            return loaded?.Groups.Count > 0 ? loaded : null;
        }
        catch (Exception e)
        {
            _log?.Invoke($"Could not read plug-in configuration at {LoggablePath.Of(path)}: {ExceptionSummary.Of(e)}");
            return null;
        }
    }

    /// <summary>
    /// The message a write failure should carry when the configuration already on disk is
    /// what stopped it. The cause is put in so the user can find the real fault — the file
    /// read-only, or open in another program so its name is taken — rather than being shown
    /// only that a write was refused.
    /// </summary>
    private static string BackupRefused(string path, BackupOutcome backup) =>
        "the configuration already installed could not be backed up, so it was left in place. " +
        $"Check that {LoggablePath.Of(path)} is not read-only or open in another program " +
        $"({LoggablePath.Scrub(backup.Failure?.GetBaseException().Message)})";

    /// <summary>
    /// A file this app wrote goes to one fixed ".bak", overwritten each time; any other file gets a
    /// new archive so no earlier copy is lost.
    /// </summary>
    private BackupOutcome Backup(string path)
    {
        if (!File.Exists(path))
        {
            return new BackupOutcome(MayOverwrite: true, Path: null, Failure: null);
        }

        bool ours;

        // A file that does not parse is not counted as this app's, so it is archived rather than
        // copied to the fixed ".bak".
        AbletonPluginConfiguration? existing = Parse(path);
        ours = existing is { IsAppWritten: true };

        try
        {
            if (ours)
            {
                File.Copy(path, path + ".bak", overwrite: true);
                _log?.Invoke($"Kept the previous plug-in configuration at {LoggablePath.Of(path)}.bak");
                return new BackupOutcome(MayOverwrite: true, Path: path + ".bak", Failure: null);
            }

            string preserved = Archive(path);
            _log?.Invoke($"The plug-in configuration at {LoggablePath.Of(path)} was not written by this app — " +
                $"archived at {LoggablePath.Of(preserved)} and replaced");

            return new BackupOutcome(MayOverwrite: true, Path: preserved, Failure: null);
        }
        catch (Exception e)
        {
            _log?.Invoke($"Could not back up {LoggablePath.Of(path)}: {ExceptionSummary.Of(e)}");
            // When copying this app's own file fails, the write still goes ahead; only a foreign
            // file that could not be copied blocks it.
            return new BackupOutcome(MayOverwrite: ours, Path: null, Failure: e);
        }
    }

    private static string Archive(string path)
    {
        // Milliseconds since the Unix epoch give names such as "x.appc.1700000000000.bak", then
        // "_2", "_3" up to "_50" within the same millisecond.
        long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        // A counter, because more than one archive can be made within the same millisecond.
        // Opening with FileMode.CreateNew alone would fail once a same-millisecond name
        // already holds an archive, and the write would not go ahead.
        const int Attempts = 50;

        for (int attempt = 1; attempt <= Attempts; attempt++)
        {
            string destination = attempt == 1
                ? $"{path}.{timestamp}.bak"
                : $"{path}.{timestamp}_{attempt}.bak";

            try
            {
                using FileStream source = File.OpenRead(path);
                using FileStream copy = new(destination, FileMode.CreateNew, FileAccess.Write);

                source.CopyTo(copy);

                return destination;
            }
            catch (IOException) when (attempt < Attempts && File.Exists(destination))
            {
            }
        }

        // Past the last attempt CreateNew surfaces the same IOException, which Write turns
        // into a failed result without touching the file.
        throw new IOException($"Could not claim an archive name beside {LoggablePath.Of(path)}");
    }
}

/// <param name="MayOverwrite">
/// False when a configuration this app did not write could not be copied aside, so it must
/// not be overwritten. Overwriting it anyway would destroy the only copy.
/// </param>
internal readonly record struct BackupOutcome(bool MayOverwrite, string? Path, Exception? Failure);

/// <summary>Outcome of writing a plug-in's Live configuration.</summary>
/// <param name="DroppedForSpace">
/// Parameters the profile maps beyond what Live can expose, which are therefore unreachable.
/// </param>
public readonly record struct AppcWriteResult(
    ConfigurationFileStatus Status,
    string Path,
    string? Content,
    string? BackupPath,
    string? Message,
    int DroppedForSpace = 0)
{
    public bool Success => Status == ConfigurationFileStatus.Created;

    /// <summary>
    /// True only when a file was actually written. Success is also true for AlreadyCurrent, which
    /// carries no content.
    /// </summary>
    public bool Wrote => Content is not null;

    public static AppcWriteResult Written(string path, string content, string? backupPath, int dropped) =>
        new(ConfigurationFileStatus.Created, path, content, backupPath, null, dropped);

    public static AppcWriteResult AlreadyCurrent(string path, int dropped) =>
        new(ConfigurationFileStatus.Created, path, null, null, null, dropped);

    public static AppcWriteResult Failed(string path, string message) =>
        new(ConfigurationFileStatus.Failed, path, null, null, message);

    /// <summary>
    /// No path exists when the write is unsupported, so an empty string stands in its place.
    /// </summary>
    public static AppcWriteResult Unsupported(string message) =>
        new(ConfigurationFileStatus.Failed, "", null, null, message);
}
