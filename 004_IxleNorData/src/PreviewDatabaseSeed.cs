using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using IxleNor.Core.FeatureGates;

namespace IxleNor.Data;

/// <summary>
/// Gives the Preview channel a working copy of the user's data, stored on the
/// user's own machine.
///
/// Preview uses its own database file. It is seeded once from the production
/// database, without the stored credentials.
/// </summary>
public static class PreviewDatabaseSeed
{
    /// <returns>Whether a seed was written.</returns>
    public static bool EnsureSeeded(
        ReleaseChannel channel, string productionPath, string destinationPath, Action<string> log)
    {
        // Only the Preview channel gets its own seeded database; every other channel reports that
        // no seed was written.
        if (channel != ReleaseChannel.Preview)
            return false;

        // Once the user has started their Preview database it is theirs and
        // is never overwritten. Every run after the first lands here.
        if (File.Exists(destinationPath))
            return false;

        // Nothing to copy is the same answer as having already copied nothing:
        // this database gets created empty.
        if (!File.Exists(productionPath))
            return false;

        try
        {
            DatabaseSnapshot.CreateWithoutCredentials(productionPath, destinationPath);
            log($"[STARTUP] Seeded {Path.GetFileName(destinationPath)} from " +
                $"{Path.GetFileName(productionPath)}");
            // True only after the copy returns without throwing; the log line is written first.
            return true;
        }
        catch (Exception ex)
        {
            // A failed copy is not a reason to take the app down — the user
            // starts empty instead. Discard the partial copy so the next run
            // gets a second chance.
            log($"[STARTUP] Could not seed the Preview database: {ex.Message}");
            // Without this, a partial file left at the destination would pass the existence check
            // above and block every later seed.
            Discard(destinationPath, log);
            return false;
        }
    }

    /// <summary>
    /// Removes the database file and the "-shm" and "-wal" files SQLite keeps beside it, so a later
    /// start finds no destination file and tries the seed again.
    /// </summary>
    private static void Discard(string destinationPath, Action<string> log)
    {
        // Each step is independent: a failed delete of one file does not stop
        // the others from being removed.
        foreach (var suffix in new[] { "", "-shm", "-wal" })
        {
            var path = destinationPath + suffix;
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                log($"[STARTUP] Could not remove the partial seed " +
                    $"{Path.GetFileName(path)}: {ex.Message}");
            }
        }
    }
}
