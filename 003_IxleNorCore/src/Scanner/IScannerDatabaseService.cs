namespace IxleNor.Core.Scanner;

/// <summary>
/// Queue of plugin scan jobs kept in the database.
/// </summary>
public interface IScannerDatabaseService
{
    Task<int> GetPluginCount();
    Task<int> GetNumberOfPluginScansByStatus(ScanStatus status);
    Task<int> GetNumberOfSucceededScans();
    Task<int> GetNumberOfFailedScans();
    Task<int> GetNumberOfPendingScans();
    Task<List<PluginScanJob>> GetPluginScansByStatus(ScanStatus status);
    /// <summary>
    /// Takes the next job to scan from the queue.
    /// </summary>
    Task<PluginScanJob?> PopNextPluginToScan();
    /// <summary>
    /// Returns whether a new job was created; a job that already exists is left as it is.
    /// </summary>
    Task<bool> CreatePluginScanDataIfNotExists(PluginScanJob pluginScanJob);
    Task UpdatePluginScanDataStatusAndError(PluginScanJob pluginScanJob);
    Task<PluginScanJob?> GetPluginScanJobById(int id);
    Task<PluginScanJob?> GetPluginScanJobByPath(string path);

    /// <summary>
    /// Builds a lookup of scan path → last detected version for all plugins in the database.
    /// </summary>
    Task<Dictionary<string, string>> GetAllPluginPathsAndVersionsAsync();

    /// <summary>
    /// Resets all jobs to a "found-only" state so the scanner treats them
    /// as newly discovered and re-scans the file from scratch.
    /// </summary>
    Task ResetAllJobsToFoundAsync();
}
