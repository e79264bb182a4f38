using IxleNor.Core.Daw.LogicPro;
using IxleNor.Core.Logging;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// Reads and edits Logic Pro's control-surface cache file on macOS,
/// ~/Library/Preferences/com.apple.logic.pro.cs, which lists the control surfaces Logic knows
/// about. Edits are made only while Logic is not running; the parsing and editing itself is done
/// by <see cref="LogicControlSurfaceCache"/>.
/// </summary>
public static class LogicControlSurfaceCacheFile {
    private const string FileName = "com.apple.logic.pro.cs";
    private const string BackupFileName = "com.apple.logic.pro.cs.backup";
    private const string PendingSuffix = ".tallavik";

    private static string CachePath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Library",
            "Preferences",
            FileName);

    /// <summary>
    /// True when Logic's cache lists the model, false when it doesn't or the file does not exist,
    /// null when the file can't be read or parsed.
    /// </summary>
    public static bool? ListsSurface(string model) {
        try {
            if (!File.Exists(CachePath)) {
                return false;
            }

            var surfaces = LogicControlSurfaceCache.ListedSurfaces(
                File.ReadAllBytes(CachePath), "Tallavik");
            // A null from the parser means the file is unrecognized, reported as null rather than
            // "not listed".
            return surfaces == null ? null : surfaces.Contains(model);
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            return null;
        }
    }

    /// <summary>
    /// Removes the given models' control-surface entries, and the detached items Logic keeps for
    /// them, from Logic's cache: backs the cache up, stages the edited cache in a pending file,
    /// checks <paramref name="logicIsOpen"/> again, then moves the pending file over the cache.
    /// </summary>
    public static LogicCacheResetOutcome RemoveSurfaces(
        IReadOnlyCollection<string> models,
        string backupDirectory,
        Func<bool> logicIsOpen,
        Action<string>? log = null) {
        // Checked up front to avoid backing up and staging when Logic is running; it is checked
        // again just before the file is replaced.
        if (logicIsOpen()) {
            return LogicCacheResetOutcome.LogicIsOpen;
        }

        var pending = CachePath + PendingSuffix;

        try {
            if (!File.Exists(CachePath)) {
                return LogicCacheResetOutcome.NothingToRemove;
            }

            var bytes = File.ReadAllBytes(CachePath);
            var own = LogicControlSurfaceCache.RemoveSurfaces(bytes, "Tallavik", models);
            // Leftover removal runs on the already-edited cache and covers both the requested
            // models and every model the installer ships.
            var rescue = own.Outcome == LogicCacheEditOutcome.Unrecognised
                ? own
                : LogicControlSurfaceCache.RemoveLeftovers(
                    own.Cache,
                    [..models, ..LogicProScriptInstaller.SurfaceModels]);
            if (rescue.Outcome == LogicCacheEditOutcome.Unrecognised) {
                log?.Invoke($"{LoggablePath.Of(CachePath)} is not laid out as expected — left untouched");
                return LogicCacheResetOutcome.Failed;
            }

            // Nothing is written, not even a backup, when neither edit changed anything.
            if (own.Outcome == LogicCacheEditOutcome.NothingToRemove &&
                rescue.Outcome == LogicCacheEditOutcome.NothingToRemove) {
                return LogicCacheResetOutcome.NothingToRemove;
            }

            Directory.CreateDirectory(backupDirectory);
            // The backup is taken from the unmodified cache and overwrites any earlier backup, so
            // only the most recent pre-edit copy is kept.
            File.Copy(CachePath, Path.Combine(backupDirectory, BackupFileName), overwrite: true);

            // Staged next to the cache so the final Move stays on the same volume and replaces the
            // cache in one step.
            File.WriteAllBytes(pending, rescue.Cache);

            // Logic may have started while the edit was staged; replacing its cache then could be
            // undone or clash, so the pending file is discarded.
            if (logicIsOpen()) {
                File.Delete(pending);
                return LogicCacheResetOutcome.LogicIsOpen;
            }

            File.Move(pending, CachePath, overwrite: true);

            if (own.RemovedModels.Count > 0) {
                log?.Invoke($"Removed {string.Join(", ", own.RemovedModels)} from Logic's control-surface cache — Logic rebuilds them from their scripts when it next starts");
            }

            if (rescue.RemovedModels.Count > 0) {
                log?.Invoke($"Removed the detached items Logic kept for {string.Join(", ", rescue.RemovedModels)}");
            }

            return LogicCacheResetOutcome.Removed;
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
            log?.Invoke($"Logic control-surface cache reset failed: {ExceptionSummary.Of(e)}");
            // Only I/O and access errors are caught; other exceptions propagate and leave any
            // pending file behind.
            TryDelete(pending);
            return LogicCacheResetOutcome.Failed;
        }
    }

    private static void TryDelete(string path) {
        try {
            File.Delete(path);
        } catch (Exception e) when (e is IOException or UnauthorizedAccessException) {
        }
    }
}
