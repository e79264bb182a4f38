/*
 * Stores and queries plugin scan jobs through Entity Framework Core, with each method creating,
 * using and disposing its own context from the factory. Count methods filter jobs by status for
 * reporting. PopNextPluginToScan claims a Found job by switching it to Scanning, and
 * ResetAllJobsToFoundAsync puts jobs back into that queue. No context is shared between calls, so
 * returned jobs are no longer tracked, and UpdatePluginScanDataStatusAndError attaches a job again
 * with Update before saving it.
 */
using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Scanner;

namespace IxleNor.PluginScanner.Database;

public class ScannerDatabaseService(IDbContextFactory<ScannerDbContext> contextFactory) : IScannerDatabaseService
{
    private readonly IDbContextFactory<ScannerDbContext> _contextFactory = contextFactory;

    public async Task<int> GetPluginCount()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        return await context.PluginScanJobs.CountAsync();
    }
    public async Task<int> GetNumberOfPluginScansByStatus(ScanStatus status)
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        return await context.PluginScanJobs
            .CountAsync(p => p.Status == status);
    }

    public async Task<int> GetNumberOfSucceededScans()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        return await context.PluginScanJobs
            .CountAsync(p => p.Status == ScanStatus.Finished || p.Status == ScanStatus.FinishedWithVulnerabilities);
    }

    public async Task<int> GetNumberOfFailedScans()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        return await context.PluginScanJobs
            .CountAsync(p => p.Status == ScanStatus.Failed || p.Status == ScanStatus.FailedWithVulnerabilities);
    }

    public async Task<int> GetNumberOfPendingScans()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        // This relies on enum order: every status value below Finished counts as pending, so where
        // a new status sits in ScanStatus decides whether it is counted here.
        return await context.PluginScanJobs
            .CountAsync(p => p.Status < ScanStatus.Finished);
    }

    public async Task<List<PluginScanJob>> GetPluginScansByStatus(ScanStatus status)
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        return await context.PluginScanJobs
            .Where(p => p.Status == status)
            .AsNoTracking()
            .ToListAsync();
    }

    public async Task<PluginScanJob?> PopNextPluginToScan()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();

        IQueryable<PluginScanJob> waiting = context.PluginScanJobs
            .Where(p => p.Status == ScanStatus.Found);

        // Bundles first, then known bundle plugins by name, then the rest.
        PluginScanJob? nextPlugin =
            await waiting.Where(p => p.IsBundle).OrderBy(p => p.Id).FirstOrDefaultAsync()
            ?? await FirstByName(waiting)
            ?? await waiting.OrderBy(p => p.Id).FirstOrDefaultAsync();

        // Marking the job Scanning and saving in this context keeps it out of later picks; null
        // means nothing is waiting.
        if (nextPlugin != null)
        {
            nextPlugin.Status = ScanStatus.Scanning;
            // Records when the job was claimed for scanning.
            nextPlugin.Timestamp = DateTime.UtcNow;
            await context.SaveChangesAsync();
        }

        return nextPlugin;
    }

    /// <summary>
    /// Oldest waiting job whose path contains a known bundle prefix. The final
    /// known-bundle check is done in memory.
    /// </summary>
    private static async Task<PluginScanJob?> FirstByName(IQueryable<PluginScanJob> waiting)
    {
        // Prefixes are tried in list order, and the first prefix with a confirmed match wins, even
        // if a job under a later prefix has a smaller Id.
        foreach (string prefix in KnownBundles.FileNamePrefixes)
        {
            // The LIKE filter narrows candidates in SQL, and ordering by Id makes the first
            // confirmed match the oldest one for this prefix.
            List<PluginScanJob> jobs = await waiting
                .Where(p => EF.Functions.Like(p.PluginPath, $"%{prefix}%"))
                .OrderBy(p => p.Id)
                .ToListAsync();

            PluginScanJob? match = jobs.FirstOrDefault(p => KnownBundles.IsKnownBundle(p.PluginPath));

            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    public async Task<bool> CreatePluginScanDataIfNotExists(PluginScanJob pluginScanJob)
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();

        // Duplicates are matched by exact path; if one exists, nothing is written and false is
        // returned.
        if (!await context.PluginScanJobs
            .AnyAsync(p => p.PluginPath == pluginScanJob.PluginPath))
        {
            context.PluginScanJobs.Add(pluginScanJob);
            await context.SaveChangesAsync();
            return true;
        }
        return false;
    }

    public async Task UpdatePluginScanDataStatusAndError(PluginScanJob pluginScanJob)
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        // Update marks every property as modified, so the whole row is written, not only status
        // and error, based on the job's Id.
        context.PluginScanJobs.Update(pluginScanJob);
        await context.SaveChangesAsync();
    }

    public async Task<PluginScanJob?> GetPluginScanJobById(int id)
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();

        return await context.PluginScanJobs
            .FirstOrDefaultAsync(p => p.Id == id);
    }

    public async Task<PluginScanJob?> GetPluginScanJobByPath(string path)
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        return await context.PluginScanJobs
            .FirstOrDefaultAsync(p => p.PluginPath == path);
    }

    public async Task<Dictionary<string, string>> GetAllPluginPathsAndVersionsAsync()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        // Jobs pending deletion are left out and a null version becomes an empty string;
        // ToDictionaryAsync throws if two rows share a path.
        return await context.PluginScanJobs
            .Where(p => p.Status != ScanStatus.PendingDeletion)
            .Select(p => new { p.PluginPath, p.PluginSystemVersion })
            .ToDictionaryAsync(p => p.PluginPath, p => p.PluginSystemVersion ?? "");
    }

    public async Task ResetAllJobsToFoundAsync()
    {
        await using ScannerDbContext context = _contextFactory.CreateDbContext();
        // ExecuteUpdateAsync issues one bulk UPDATE without loading entities, so no SaveChanges
        // call is needed; Timestamp is left unchanged.
        await context.PluginScanJobs
            .Where(p => p.Status != ScanStatus.PendingDeletion && p.Status != ScanStatus.Found)
            .ExecuteUpdateAsync(s => s
                .SetProperty(p => p.Status, ScanStatus.Found)
                .SetProperty(p => p.ErrorMessage, (string?)null));
    }
}
