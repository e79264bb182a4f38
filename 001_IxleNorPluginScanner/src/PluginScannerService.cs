using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;
using IxleNor.Core.Logging;
using IxleNor.Core.Parameters;
using IxleNor.Core.Platform;
using IxleNor.Core.Scanner;
using IxleNor.PluginScanner.Discovery;

namespace IxleNor.PluginScanner;

/// <summary>
/// Owns the scanner processes, TCP listeners and cancellation sources it creates; Dispose and the
/// finalizer both end in StopScanning, and the _disposed flag makes any later Dispose call return
/// at once.
/// </summary>
public class PluginScannerService : IDisposable
{
    /// <summary>
    /// When true, ScannerLimit lets only slot 0 run while no result has been parsed, nothing has
    /// been counted as scanned or failed, and fewer than 30 seconds have passed since the hold
    /// began.
    /// </summary>
    public bool HoldAtOneScannerUntilFirstResult { get; set; }

    /// <summary>
    /// PluginScanned and PluginScanFailed are raised only by DrainQueuesAsync on its background
    /// task while it holds _dispatchGate; ScanCompleted comes from the scan loop, and
    /// ScanProgressUpdated from whichever thread changed a counter or the current plugin.
    /// </summary>
    public event EventHandler<PluginScanData>? PluginScanned;
    public event EventHandler<PluginScanData>? PluginScanFailed;
    public event EventHandler? ScanCompleted;
    public event EventHandler<ScanProgress>? ScanProgressUpdated;

    /// <summary>
    /// Reports finished work as scanned plus failed; for example 7 scanned and 2 failed out of 20
    /// gives ScanProgress(current name, 9, 20).
    /// </summary>
    private void FireProgress() =>
        ScanProgressUpdated?.Invoke(this, new ScanProgress(
            _scanState.CurrentPlugin,
            _scanState.ScannedCount + _scanState.FailedCount,
            _scanState.TotalPlugins));

    /// <summary>
    /// The increment is locked on _scanState because results arrive from several client handler
    /// tasks and process exit handlers at once; the progress event is raised after the lock is
    /// released.
    /// </summary>
    private void CountScanned()
    {
        lock (_scanState) _scanState.ScannedCount++;
        FireProgress();
    }

    private void CountFailed()
    {
        lock (_scanState) _scanState.FailedCount++;
        FireProgress();
    }

    /// <summary>
    /// A full rescan returns every stored job to Found and zeroes both counters under the database
    /// semaphore; without it, finished results stay and only new or version-changed plugins get
    /// queued. Either way the loop is asked to rediscover files, put in the Initializing state and
    /// woken at once.
    /// </summary>
    public async Task RequestRescanAsync(bool fullRescan)
    {
        if (fullRescan)
        {
            await ScannerDbSemaphore.WaitAsync();
            try
            {
                await _scannerDatabaseService.ResetAllJobsToFoundAsync();
                _scanState.ScannedCount = 0;
                _scanState.FailedCount = 0;
            }
            finally
            {
                ScannerDbSemaphore.Release();
            }
        }

        // Clearing this lets ScanCompleted fire again once the new round drains.
        _scanCompletionHandled = false;
        _rediscoverPluginsRequested = true;
        _scanState.State = ScannerState.Initializing;
        TriggerScanCheck();
    }

    private const string LoggerPrefix = "SCANNER";
    /// <summary>
    /// Passed to the screenshot process in the argument position where pool scanners receive their
    /// slot index.
    /// </summary>
    private const int ScreenshotScannerIndex = 99;
    /// <summary>
    /// A screenshot process that exits with this code is reported as Cancelled whether or not a
    /// file was written.
    /// </summary>
    private const int ScreenshotCancelledExitCode = 1;
    /// <summary>
    /// A screenshot file must be larger than this many bytes to count as produced.
    /// </summary>
    private const long MinimumScreenshotBytes = 1024;

    /// <summary>
    /// Holds the running screenshot process; CreateScreenshotAsync, StopScreenshotAsync and
    /// StopScanning each copy it to a local and set it to null before acting on it.
    /// </summary>
    private volatile Process? _screenshotProcess;
    /// <summary>
    /// Counters, current plugin name and loop state shared by the scan loop, the network handlers
    /// and the progress events; the object is also the lock for counter increments.
    /// </summary>
    private readonly ScanState _scanState = new();

    private readonly ILoggerService _logger;
    private readonly ScannerSettings _scannerSettings;
    private readonly IScannerDatabaseService _scannerDatabaseService;

    /// <summary>
    /// Guards _pluginLocationsVst3, which the location setters change from caller threads while
    /// GetPluginPaths copies it on the scan loop.
    /// </summary>
    private readonly object _pluginLocationsGate = new();

    /// <summary>
    /// Replaced as a whole list by GetPluginPaths rather than changed in place, so readers on the
    /// loop iterate a complete list.
    /// </summary>
    private volatile IReadOnlyList<PluginFile> _pluginFiles;
    private readonly CancellationTokenSource _scannerTaskCancellationTokenSource;
    /// <summary>
    /// One source per slot, added in slot order by InitializeScanners; StopScanning cancels them
    /// and Dispose disposes them.
    /// </summary>
    private readonly List<CancellationTokenSource> _scannerCancellationTokenSources;
    private readonly List<string> _pluginLocationsVst3;
    /// <summary>
    /// Job the slot's process is working on: set when SendNextPluginToScanner hands out a plugin
    /// and set back to null by the process exit handler or KillScanner. DATA, ERROR, BUNDLE and
    /// PLUGIN_DONE messages carry only the slot index, and this entry tells which plugin they
    /// belong to.
    /// </summary>
    private readonly ConcurrentDictionary<int, PluginScanJob?> _currentScanJobs;
    /// <summary>
    /// A slot is free when its entry is null or the process has exited;
    /// StartScannersForAvailableJobs and the completion check test exactly that.
    /// </summary>
    private readonly ConcurrentDictionary<int, Process?> _scannerProcesses;
    /// <summary>
    /// A new Guid is drawn on every process start and reset to Guid.Empty when the process exits;
    /// SendNextPluginToScanner copies it into the job, so IsJobCurrentlyRunning can tell a job of
    /// the live process from one left by an earlier process in the same slot.
    /// </summary>
    private readonly ConcurrentDictionary<int, Guid> _scannerSessions; // Track which session each scanner is currently handling
    /// <summary>
    /// Refreshed on process start, when a job is handed out and on every accepted message;
    /// ShouldStopHangingJob compares it with the heartbeat timeout.
    /// </summary>
    private readonly ConcurrentDictionary<int, DateTime> _scannerLastActivity; // Track last activity time for each scanner (don't wait too long for a hanging scanner)
    /// <summary>
    /// One listener per slot, in slot order; its port sits at the same index in _scannerPorts.
    /// </summary>
    private List<TcpListener>? _listeners;

    /// <summary>
    /// Filled by the network handlers, the hang checks and the process exit handler, and emptied
    /// only by DrainQueuesAsync.
    /// </summary>
    private readonly ConcurrentQueue<PluginScanData> _scannedPluginsQueue = new();
    private readonly ConcurrentQueue<PluginScanData> _failedPluginsQueue = new();
    /// <summary>
    /// Held while the drain dequeues and raises events, and while HandleScanCompletion tests both
    /// queues for emptiness, so the queues are not judged empty partway through a drain batch.
    /// </summary>
    private readonly object _dispatchGate = new();

    /// <summary>
    /// Keys are "first|second" pairs of bundle paths already logged; the byte value carries
    /// nothing.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _reportedDuplicateClassBinaries = new();

    /// <summary>
    /// Makes ScanCompleted fire once per round; every path that adds or reopens work sets it back
    /// to false.
    /// </summary>
    private volatile bool _scanCompletionHandled;
    /// <summary>
    /// Set by the first parsed DATA result and never cleared within this class, so the warm-up hold
    /// happens at most once per instance.
    /// </summary>
    private volatile bool _firstResultSeen;
    /// <summary>
    /// Static with a count of one, so the database calls that take it are serialised across every
    /// instance in the process, not only within this one.
    /// </summary>
    private static readonly SemaphoreSlim ScannerDbSemaphore = new(1,1);

    /// <summary>
    /// A frame that declares a length of zero, a negative length or more than 10,000,000 bytes ends
    /// the connection.
    /// </summary>
    private const int MaxMessageLength = 10_000_000;
    /// <summary>
    /// A message body is read in pieces of at most this size; a 20,000-byte body takes reads of
    /// 8192, 8192 and 3616 bytes, or more reads if the socket returns less.
    /// </summary>
    private const int NetworkChunkSize = 8192;

    private bool _disposed;

    public PluginScannerService(ILoggerService loggerService, ScannerSettings scannerSettings,
        IScannerDatabaseService scannerDatabaseService)
    {
        _logger = loggerService;
        _scannerSettings = scannerSettings;
        _pluginLocationsVst3 = _scannerSettings.Vst3PluginLocations;
        _scannerDatabaseService = scannerDatabaseService;

        _pluginFiles = Array.Empty<PluginFile>();

        _scannerTaskCancellationTokenSource = new CancellationTokenSource();
        _scannerCancellationTokenSources = [];
        _currentScanJobs = new ConcurrentDictionary<int, PluginScanJob?>();
        _scannerProcesses = new ConcurrentDictionary<int, Process?>();
        _scannerSessions = new ConcurrentDictionary<int, Guid>();
        _scannerLastActivity = new ConcurrentDictionary<int, DateTime>();
    }

    /// <summary>
    /// Runs the same shutdown as Dispose when the object is collected without being disposed; the
    /// _disposed flag stops it from running twice.
    /// </summary>
    ~PluginScannerService()
    {
        Dispose();
    }

    /// <summary>
    /// Upper bound on the one-scanner hold in ScannerLimit.
    /// </summary>
    private static readonly TimeSpan OneScannerWarmUpLimit = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Filled by RunScannerCommunication; index i is the port slot i's process is told to connect
    /// to.
    /// </summary>
    private readonly List<int> _scannerPorts = [];
    /// <summary>
    /// Starts at zero; DelayBasedOnState waits on it with a timeout, so a release from
    /// TriggerScanCheck ends the loop's sleep early.
    /// </summary>
    private readonly SemaphoreSlim _workAvailableSignal = new(0);
    /// <summary>
    /// Slot indices that have sent READY, each added at most once.
    /// </summary>
    private readonly List<int> _registeredIdentities = [];
    /// <summary>
    /// Starts true so the loop's first tick discovers plugin files.
    /// </summary>
    private volatile bool _rediscoverPluginsRequested = true;
    // Started when the scan first holds itself to one scanner; its elapsed time ends the hold.
    private readonly Stopwatch _oneScannerWarmUp = new();

    // Plugins whose rescan was requested while their own scan was running: the request
    // waits here until the plugin reaches a settled state.
    private readonly ConcurrentDictionary<string, byte> _rescanWhenFinished = new();

    /// <summary>
    /// Starts the scan loop, the listener setup and the queue drain as unobserved background tasks
    /// and returns at once; failures inside them are logged by the tasks themselves and never reach
    /// the returned task, which faults only if Task.Run throws.
    /// </summary>
    public Task StartScannerLoop()
    {
        try
        {
            int parallelProcessesCount = _scannerSettings.ParallelScannerProcesses;
            _ = Task.Run(() => ScanAsync());

            _ = Task.Run(() => RunScannerCommunication(_scannerTaskCancellationTokenSource, parallelProcessesCount));

            // Forward completed scans without the scanner loop: a plugin whose work is
            // done should show as done even while the loop is busy.
            _ = Task.Run(() => DrainQueuesAsync());

            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            return Task.FromException(e);
        }
    }

    /// <summary>
    /// Each tick runs, in order: rediscovery if requested, the hang check, the deferred-rescan
    /// check, then either starting processes for Found jobs or the completion check, and finally a
    /// sleep that a TriggerScanCheck call can cut short.
    /// </summary>
    public async Task ScanAsync()
    {
        int parallelProcessesCount = _scannerSettings.ParallelScannerProcesses;
        DateTime scanStartTime = DateTime.UtcNow;

        // Slot entries exist and counters are loaded from the database before the first tick, so
        // progress resumes from stored totals instead of zero.
        await InitializeScanners(parallelProcessesCount);
        bool initialRun = true;

        while (!_scannerTaskCancellationTokenSource.Token.IsCancellationRequested)
        {
            if (initialRun)
            {
                // Only on the first tick, before any process of this run has started, so every job
                // still in Scanning belongs to an earlier run.
                await PerformInitialSetup();
                initialRun = false;
            }

            if (_rediscoverPluginsRequested)
            {
                _rediscoverPluginsRequested = false;
                // Version changes are applied before PrepareScanJobs because PrepareScanJobs
                // computes TotalPlugins from the pending count; a plugin reopened here has already
                // been taken off its counter and set to Found, so it is counted as pending instead
                // of twice.
                await CheckForPluginVersionChanges();
                await PrepareScanJobs();
            }
            // The heartbeat timeout is configured in seconds.
            await CheckForHangingJobs(TimeSpan.FromSeconds(_scannerSettings.ScannerHeartbeatTimeoutSeconds));
            await RequeueRescansThatHadToWait();

            // Jobs in Found are the ones a READY or PLUGIN_DONE message can still hand out.
            int jobsReadyToBeProcessed = await GetJobsReadyCount();

            if (jobsReadyToBeProcessed > 0)
            {
                await StartScannersForAvailableJobs(parallelProcessesCount, jobsReadyToBeProcessed);
            }
            else
            {
                // Only when nothing is waiting in Found; processes still running, undrained queues
                // or jobs left in Scanning hold completion back.
                await HandleScanCompletion(scanStartTime);
            }

            await DelayBasedOnState(jobsReadyToBeProcessed);
        }

        _logger.Log("Scanner stopped", LoggerPrefix);
    }

    /// <summary>
    /// Every 100 ms it dispatches all queued successes and then all queued failures; event handlers
    /// run inside _dispatchGate, so a slow handler also delays HandleScanCompletion. A cancellation
    /// during the delay ends the task.
    /// </summary>
    private async Task DrainQueuesAsync()
    {
        while (!_scannerTaskCancellationTokenSource.Token.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(100, _scannerTaskCancellationTokenSource.Token);
                bool anyItemDispatched = false;

                lock (_dispatchGate)
                {
                    while (_scannedPluginsQueue.TryDequeue(out PluginScanData? x))
                    {
                        PluginScanned?.Invoke(this, x);
                        anyItemDispatched = true;
                    }

                    while (_failedPluginsQueue.TryDequeue(out PluginScanData? y))
                    {
                        PluginScanFailed?.Invoke(this, y);
                        anyItemDispatched = true;
                    }
                }

                if (anyItemDispatched)
                {
                    // A dispatched batch may have been the last outstanding work, so the loop is
                    // woken to run its completion check now rather than after its sleep.
                    TriggerScanCheck();
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Sets up slots 0 to parallelProcessesCount - 1; TryAdd keeps any existing job or process
    /// entry, while session and activity entries are overwritten.
    /// </summary>
    private async Task InitializeScanners(int parallelProcessesCount)
    {
        for (int i = 0; i < parallelProcessesCount; i++)
        {
            _scannerSessions[i] = Guid.Empty;
            _currentScanJobs.TryAdd(i, null);
            _scannerProcesses.TryAdd(i, null);
            _scannerLastActivity[i] = DateTime.UtcNow;

            _scannerCancellationTokenSources.Add(new CancellationTokenSource());
        }

        _scanState.State = ScannerState.Initializing;
        // Counts from earlier runs are loaded so the progress totals include plugins already
        // settled in the database.
        _scanState.ScannedCount = await _scannerDatabaseService.GetNumberOfSucceededScans();
        _scanState.FailedCount = await _scannerDatabaseService.GetNumberOfFailedScans();
        _logger.Log("Scanner started", LoggerPrefix);
    }

    private async Task PerformInitialSetup()
    {
        await ResetHangingJobsFromPreviousSessions();
    }

    /// <summary>
    /// Returns every job found in Scanning to Found so it is handed out again; counters are not
    /// changed because such a job was never counted as settled.
    /// </summary>
    private async Task ResetHangingJobsFromPreviousSessions()
    {
        await ScannerDbSemaphore.WaitAsync();
        try
        {
            List<PluginScanJob> leftOverJobs = await _scannerDatabaseService.GetPluginScansByStatus(ScanStatus.Scanning);
            foreach (PluginScanJob job in leftOverJobs)
            {
                job.Status = ScanStatus.Found;
                await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(job);
            }
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }
    }

    /// <summary>
    /// Refreshes _pluginFiles from disk, then compares versions only for paths already stored;
    /// paths not yet in the database are left to PrepareScanJobs. Any error is logged and the loop
    /// carries on.
    /// </summary>
    private async Task CheckForPluginVersionChanges()
    {
        try
        {
            await GetPluginPaths();

            Dictionary<string, string> existingPathsAndVersionsDict =
                await _scannerDatabaseService.GetAllPluginPathsAndVersionsAsync();

            foreach (PluginFile pluginFile in _pluginFiles)
            {
                if (existingPathsAndVersionsDict.TryGetValue(pluginFile.Path, out string? existingVersion))
                {
                    await HandleVersionMismatch(pluginFile, existingVersion);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error checking for different versions of plugins: {e.Message}", LoggerPrefix);
        }
    }

    /// <summary>
    /// Stored "" with "1.2" on disk only patches the stored version; stored "1.2" with "1.3" on
    /// disk reopens the plugin; stored "1.2" with "" on disk does nothing, so an unreadable version
    /// never causes a rescan.
    /// </summary>
    private async Task HandleVersionMismatch(PluginFile pluginFile, string existingVersion)
    {
        if (string.IsNullOrEmpty(existingVersion) && !string.IsNullOrEmpty(pluginFile.Version))
        {
            await PatchSystemVersion(pluginFile);
            return;
        }

        if (!string.IsNullOrEmpty(pluginFile.Version) && pluginFile.Version != existingVersion)
        {
            await MarkPluginForRescan(pluginFile, existingVersion);
        }
    }

    /// <summary>
    /// Writes the version onto the stored job without touching its status, so an existing result is
    /// kept.
    /// </summary>
    private async Task PatchSystemVersion(PluginFile pluginFile)
    {
        _logger.Log(
            $"Patching system version for plugin {Path.GetFileName(pluginFile.Path)} to {pluginFile.Version}",
            LoggerPrefix);

        PluginScanJob? jobToUpdate = await _scannerDatabaseService.GetPluginScanJobByPath(pluginFile.Path);

        if (jobToUpdate != null)
        {
            jobToUpdate.PluginSystemVersion = pluginFile.Version;
            await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(jobToUpdate);
        }
    }

    /// <summary>
    /// A path missing from the database is inserted as a new Found job; a settled job is reopened
    /// with the new version and taken off its counter.
    /// </summary>
    private async Task MarkPluginForRescan(PluginFile pluginFile, string existingVersion)
    {
        _logger.Log(
            $"Plugin {Path.GetFileName(pluginFile.Path)} has a different version on the system ({pluginFile.Version}) than in the database ({existingVersion}). Scanning new version",
            LoggerPrefix);

        PluginScanJob? pluginJobInDb = await _scannerDatabaseService.GetPluginScanJobByPath(pluginFile.Path);

        if (pluginJobInDb is null)
        {
            var newPlugin = new PluginScanJob
            {
                PluginPath = pluginFile.Path,
                PluginSystemVersion = pluginFile.Version,
                Status = ScanStatus.Found,
            };
            await _scannerDatabaseService.CreatePluginScanDataIfNotExists(newPlugin);
            return;
        }

        // Only post-scan results are invalid; a job that has not finished yet —
        // queued, or already claimed by a scanner — keeps its place and uses the new copy.
        if (pluginJobInDb.Status < ScanStatus.Finished)
        {
            return;
        }

        // The plugin was already counted as scanned or failed; taking it off that count keeps
        // ScannedCount + FailedCount no larger than TotalPlugins after it is queued again.
        if (pluginJobInDb.Status == ScanStatus.Failed)
            _scanState.FailedCount--;
        else
            _scanState.ScannedCount--;
        pluginJobInDb.Status = ScanStatus.Found;
        pluginJobInDb.PluginSystemVersion = pluginFile.Version;
        // Reopened work means the round can complete again.
        _scanCompletionHandled = false;

        await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(pluginJobInDb);
    }

    /// <summary>
    /// Inserts a Found job for each discovered file; when the insert call returns true the
    /// completion flag is cleared. TotalPlugins is then recomputed as settled plus pending, for
    /// example 40 scanned, 3 failed and 7 pending give 50.
    /// </summary>
    private async Task PrepareScanJobs()
    {
        // With no files, or once cancelled, nothing is written and TotalPlugins keeps its previous
        // value.
        if (_scannerTaskCancellationTokenSource.Token.IsCancellationRequested || _pluginFiles.Count == 0)
        {
            return;
        }

        await ScannerDbSemaphore.WaitAsync();
        try
        {
            foreach (PluginFile plugin in _pluginFiles)
            {
                if (_scannerTaskCancellationTokenSource.Token.IsCancellationRequested)
                {
                    // Returning here still releases the semaphore through finally, but
                    // TotalPlugins is not recomputed.
                    return;
                }

                PluginScanJob pluginScanJob = new PluginScanJob
                {
                    PluginPath = plugin.Path,
                    PluginSystemVersion = plugin.Version,
                    Status = ScanStatus.Found
                };

                if (await _scannerDatabaseService.CreatePluginScanDataIfNotExists(pluginScanJob))
                {
                    _scanCompletionHandled = false;
                }
            }

            _scanState.TotalPlugins = _scanState.ScannedCount + _scanState.FailedCount + await _scannerDatabaseService.GetNumberOfPendingScans();
        }
        catch (Exception e)
        {
            _logger.LogError($"Error preparing plugin scan: {e.Message}", LoggerPrefix);
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }
    }

    /// <summary>
    /// Every job in Scanning is tested against the timeout; an error while doing so is logged and
    /// the loop carries on.
    /// </summary>
    private async Task CheckForHangingJobs(TimeSpan heartbeatTimeout)
    {
        try
        {
            var potentialHangingJobs = await GetPotentialHangingJobs();

            foreach (var hangingJob in potentialHangingJobs)
            {
                if (ShouldStopHangingJob(hangingJob, heartbeatTimeout))
                {
                    await HandleHangingJob(hangingJob);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error checking for hanging jobs: {e.Message}", LoggerPrefix);
        }
    }

    private async Task<List<PluginScanJob>> GetPotentialHangingJobs()
    {
        await ScannerDbSemaphore.WaitAsync();
        try
        {
            return await _scannerDatabaseService.GetPluginScansByStatus(ScanStatus.Scanning);
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }
    }

    /// <summary>
    /// A job its process still owns is judged by the slot's last message time, falling back to the
    /// job's Timestamp; any other job by its Timestamp alone. With a 60-second timeout and the last
    /// message 75 seconds ago, the job counts as hung.
    /// </summary>
    private bool ShouldStopHangingJob(PluginScanJob job, TimeSpan heartbeatTimeout)
    {
        if (IsJobCurrentlyRunning(job))
        {
            DateTime lastActivityTime = _scannerLastActivity.TryGetValue(job.ScannerId, out var activityTime)
                ? activityTime
                : job.Timestamp;
            return DateTime.UtcNow - lastActivityTime > heartbeatTimeout;
        }

        return DateTime.UtcNow - job.Timestamp > heartbeatTimeout;
    }

    /// <summary>
    /// A job whose result already waits in the scanned queue is left alone, since it has finished
    /// and only the event is pending. Otherwise a job its live process still owns is failed and the
    /// process killed, a job carrying a SessionId other than Guid.Empty is failed as orphaned, and
    /// only a job with Guid.Empty goes back to Found.
    /// </summary>
    private async Task HandleHangingJob(PluginScanJob hangingJob)
    {
        if (_scannedPluginsQueue.Any(p => p.PluginPath == hangingJob.PluginPath))
        {
            _logger.Log($"Plugin {Path.GetFileName(hangingJob.PluginPath)} is already in processing queue, skipping timeout action", LoggerPrefix);
            return;
        }

        if (IsJobCurrentlyRunning(hangingJob))
        {
            await HandleActiveHangingJob(hangingJob);
            return;
        }

        if (hangingJob.SessionId != Guid.Empty)
        {
            await HandleOrphanedJob(hangingJob);
            return;
        }

        await RequeueHangingJob(hangingJob);
    }

    /// <summary>
    /// True only when the slot holds a job with the same path and session and the slot's process
    /// has not exited; after a slot restarts with a new session, jobs stamped with the old session
    /// no longer match.
    /// </summary>
    private bool IsJobCurrentlyRunning(PluginScanJob job)
    {
        if (!_currentScanJobs.TryGetValue(job.ScannerId, out var currentJob))
        {
            return false;
        }

        return currentJob != null &&
               currentJob.PluginPath == job.PluginPath &&
               currentJob.SessionId == job.SessionId &&
               _scannerProcesses.TryGetValue(job.ScannerId, out Process? process) &&
               process != null &&
               !process.HasExited;
    }

    /// <summary>
    /// The slot's in-memory job is marked Failed as well, so when the killed process exits its
    /// Exited handler sees Failed and does not report the plugin a second time.
    /// </summary>
    private async Task HandleActiveHangingJob(PluginScanJob hangingJob)
    {
        _logger.Log($"Hanging job detected (scanner silent past heartbeat): {Path.GetFileName(hangingJob.PluginPath)}", LoggerPrefix);

        hangingJob.Status = ScanStatus.Failed;
        hangingJob.ErrorMessage = "Scanner stopped: no progress within heartbeat window";

        await UpdateHangingJobInDatabase(hangingJob);

        if (_currentScanJobs.TryGetValue(hangingJob.ScannerId, out PluginScanJob? currentJob) && currentJob != null)
        {
            currentJob.Status = ScanStatus.Failed;
            currentJob.ErrorMessage = "Scanner stopped: no progress within heartbeat window";
        }

        _failedPluginsQueue.Enqueue(new PluginScanData
        {
            Name = Path.GetFileName(hangingJob.PluginPath),
            PluginPath = hangingJob.PluginPath,
            Status = ScanStatus.Failed,
            ErrorMessage = "Scanner stopped: no progress within heartbeat window",
        });

        // KillScanner clears the slot's job and session before killing, so no later message from
        // the dying process is applied to this plugin.
        await KillScanner(hangingJob.ScannerId);
        CountFailed();
    }

    /// <summary>
    /// The job is read again from the database and left alone if its status has moved past
    /// Scanning, which means it was settled after the hang check read it.
    /// </summary>
    private async Task HandleOrphanedJob(PluginScanJob hangingJob)
    {
        PluginScanJob? currentJobState = await GetCurrentJobState(hangingJob.Id);
        if (currentJobState != null && currentJobState.Status > ScanStatus.Scanning)
        {
            return;
        }

        _logger.Log($"Orphaned job detected (session {hangingJob.SessionId}, scanner moved on): {hangingJob.PluginPath}", LoggerPrefix);
        hangingJob.Status = ScanStatus.Failed;
        hangingJob.ErrorMessage = "Job orphaned - scanner moved to next plugin";

        await UpdateHangingJobInDatabase(hangingJob);
        CountFailed();
        _failedPluginsQueue.Enqueue(new PluginScanData
        {
            Name = Path.GetFileName(hangingJob.PluginPath),
            PluginPath = hangingJob.PluginPath,
            Status = ScanStatus.Failed,
            ErrorMessage = "Job orphaned - scanner moved to next plugin",
        });
    }

    /// <summary>
    /// The scanner id of -1 and null session make the job look unclaimed; it goes back to Found to
    /// be handed out again and is not counted as failed.
    /// </summary>
    private async Task RequeueHangingJob(PluginScanJob hangingJob)
    {
        _logger.Log($"Hanging job detected, but scanner process has exited, so we are restarting it: {hangingJob.PluginPath}", LoggerPrefix);

        hangingJob.Status = ScanStatus.Found;
        hangingJob.ScannerId = -1;
        hangingJob.ErrorMessage = "";
        hangingJob.SessionId = null;

        await UpdateHangingJobInDatabase(hangingJob);
    }

    private async Task<PluginScanJob?> GetCurrentJobState(int jobId)
    {
        await ScannerDbSemaphore.WaitAsync();
        try
        {
            return await _scannerDatabaseService.GetPluginScanJobById(jobId);
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }
    }

    private async Task UpdateHangingJobInDatabase(PluginScanJob job)
    {
        await ScannerDbSemaphore.WaitAsync();
        try
        {
            await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(job);
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }
    }

    /// <summary>
    /// On a first scan with hold enabled and nothing counted, 4 configured processes give a limit
    /// of 1 until a DATA result arrives or 30 seconds pass, then 4. If counters loaded from the
    /// database are above zero, the hold never starts.
    /// </summary>
    private int ScannerLimit(int parallelProcessesCount)
    {
        // No hold once a result has been seen or any plugin of the scan has been counted.
        if (!HoldAtOneScannerUntilFirstResult || _firstResultSeen
            || _scanState.ScannedCount + _scanState.FailedCount > 0)
        {
            return parallelProcessesCount;
        }

        // Until the first result arrives, the scan keeps to one scanner for at most the
        // warm-up limit.
        if (!_oneScannerWarmUp.IsRunning)
        {
            _oneScannerWarmUp.Start();
        }

        return _oneScannerWarmUp.Elapsed < OneScannerWarmUpLimit ? 1 : parallelProcessesCount;
    }

    /// <summary>
    /// Walks slots 0 to limit - 1 and starts a process on each free slot, stopping once as many
    /// processes have started as there are Found jobs. With 4 slots, slot 0 busy and 2 jobs ready,
    /// slots 1 and 2 are started. A started process gets its first job only after it connects and
    /// sends READY.
    /// </summary>
    private Task StartScannersForAvailableJobs(int parallelProcessesCount, int jobsReadyToBeProcessed)
    {
        try
        {
            int limit = ScannerLimit(parallelProcessesCount);

            for (int i = 0; i < limit && jobsReadyToBeProcessed > 0; i++)
            {
                if (_scannerProcesses.TryGetValue(i, out Process? process) &&
                    (process == null || process.HasExited))
                {
                    // Relies on RunScannerCommunication having bound the listeners, since the
                    // slot's port is read from _scannerPorts by index.
                    StartScanner(AppEnvironment.GetScannerDirectory(), i, _scannerPorts[i]);
                    // A Rescan state survives starting processes; anything else becomes
                    // Initializing, which gives the loop its 2-second tick.
                    _scanState.State = _scanState.State == ScannerState.Rescan
                        ? ScannerState.Rescan
                        : ScannerState.Initializing;
                    jobsReadyToBeProcessed--;
                }
            }

            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            return Task.FromException(e);
        }
    }

    /// <summary>
    /// The round is done only when no slot has a live process, both result queues are empty and no
    /// job is left in Scanning. State becomes Done on each such tick, but the event fires once
    /// until the flag is cleared again.
    /// </summary>
    private async Task HandleScanCompletion(DateTime scanStartTime)
    {
        bool allScannersExited = _scannerProcesses.Values.All(p => p == null || p.HasExited);
        bool queuesEmpty = false;

        lock (_dispatchGate)
        {
            queuesEmpty = _scannedPluginsQueue.IsEmpty && _failedPluginsQueue.IsEmpty;
        }

        int stillScanning = await _scannerDatabaseService.GetNumberOfPluginScansByStatus(ScanStatus.Scanning);

        if (!_scanCompletionHandled)
        {
            // The check is logged only while completion is still pending, so idle ticks after a
            // finished round stay quiet.
            _logger.Log($"Completion check: AllScannersExited={allScannersExited}, QueuesEmpty={queuesEmpty}, StillScanningInDB={stillScanning}, ScannedCount={_scanState.ScannedCount}, FailedCount={_scanState.FailedCount}, TotalPlugins={_scanState.TotalPlugins}", LoggerPrefix);
        }

        if (allScannersExited && queuesEmpty && stillScanning == 0)
        {
            _scanState.State = ScannerState.Done;

            if (!_scanCompletionHandled)
            {
                _scanCompletionHandled = true;
                _logger.Log($"Scanning completed in {(DateTime.UtcNow - scanStartTime).TotalSeconds} seconds", LoggerPrefix);
                ScanCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private async Task<int> GetJobsReadyCount()
    {
        await ScannerDbSemaphore.WaitAsync();
        try
        {
            return await _scannerDatabaseService.GetNumberOfPluginScansByStatus(ScanStatus.Found);
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }
    }

    /// <summary>
    /// Sleeps 30 seconds when Idle with nothing ready, 2 seconds while Initializing, and 10 seconds
    /// otherwise, including Rescan and Done; a TriggerScanCheck release or cancellation ends the
    /// wait early, and cancellation is swallowed so the loop's own condition ends it.
    /// </summary>
    private async Task DelayBasedOnState(int jobsReadyToBeProcessed)
    {
        int delayMs;

        if (_scanState.State == ScannerState.Idle && jobsReadyToBeProcessed == 0)
        {
            delayMs = 30000;
        }
        else if (_scanState.State == ScannerState.Initializing)
        {
            delayMs = 2000;
        }
        else
        {
            delayMs = 10000;
        }

        try
        {
            if (await _workAvailableSignal.WaitAsync(delayMs, _scannerTaskCancellationTokenSource.Token))
            {
                _logger.LogDebug("Scanner woke up due to explicit signal", LoggerPrefix);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancelled
        }
    }

    /// <summary>
    /// Releases only when the count is zero, so several triggers between two waits usually collapse
    /// into one wake-up instead of making the loop run several extra ticks.
    /// </summary>
    private void TriggerScanCheck()
    {
        try
        {
            if (_workAvailableSignal.CurrentCount == 0)
            {
                _workAvailableSignal.Release();
            }
        }
        catch (SemaphoreFullException)
        {
            // Already signaled
        }
        catch (ObjectDisposedException)
        {
            // Service disposed
        }
    }

    /// <summary>
    /// The slot's job and session are cleared before the kill, so the Exited handler that follows
    /// finds no job and does not record a second failure.
    /// </summary>
    private async Task KillScanner(int scannerIndex)
    {
        _currentScanJobs.TryUpdate(scannerIndex, null, _currentScanJobs[scannerIndex]);
        _scannerSessions.TryUpdate(scannerIndex, Guid.Empty, _scannerSessions[scannerIndex]);

        if (_scannerProcesses.TryGetValue(scannerIndex, out Process? proc) && proc != null && !proc.HasExited)
        {
            _logger.Log($"Killing scanner process {scannerIndex}", LoggerPrefix);
            proc.Kill();
            await proc.WaitForExitAsync();
        }
    }

    /// <summary>
    /// Runs a scanner process that opens the plugin and writes a screenshot of its editor
    /// to the path given by <see cref="ScreenshotPathFor"/>.
    /// </summary>
    public async Task<ScreenshotResult> CreateScreenshotAsync(string pluginPath, string pluginName,
        CancellationToken ct = default)
    {
        // A leftover file from an earlier run is removed first, so it cannot be mistaken for this
        // run's output.
        string target = ScreenshotPathFor(pluginName);
        if (File.Exists(target))
        {
            File.Delete(target);
        }

        // Only one screenshot process runs at a time; any earlier one is killed and awaited before
        // the new one starts.
        await StopScreenshotAsync().ConfigureAwait(false);

        string workingDir = AppEnvironment.GetWorkingDirectory();

        var screenshotStartInfo = new ProcessStartInfo
        {
            FileName = ResolveScannerPath(),
            RedirectStandardOutput = false,
            RedirectStandardError = false,
            UseShellExecute = false,
            CreateNoWindow = false
        };
        using var process = new Process { StartInfo = screenshotStartInfo };
        // Arguments are the working directory, the screenshot index, 0 where pool scanners receive
        // their port, the plugin path and the plugin name.
        process.StartInfo.ArgumentList.Add(workingDir);
        process.StartInfo.ArgumentList.Add(ScreenshotScannerIndex.ToString());
        process.StartInfo.ArgumentList.Add("0");
        process.StartInfo.ArgumentList.Add(pluginPath);
        process.StartInfo.ArgumentList.Add(pluginName);

        try
        {
            process.Start();
            _screenshotProcess = process;
            await process.WaitForExitAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation through ct kills the process and reports Cancelled without looking at
            // the file; finally clears the field in every case.
            TryKill(process);
            return ScreenshotResult.Cancelled;
        }
        catch (Exception e)
        {
            _logger.LogError($"Screenshot process failed to run for {pluginName}: {e.Message}", LoggerPrefix);
            return ScreenshotResult.Failed;
        }
        finally
        {
            _screenshotProcess = null;
        }

        return InterpretScreenshotExit(process.ExitCode, target, pluginName);
    }

    /// <summary>
    /// Exit 0 with a 50 KB file is Success; exit 0 with an 800-byte file is Failed; exit 1 is
    /// Cancelled with or without a file; exit 139 with a 50 KB file is Success; exit 139 with no
    /// file is Failed.
    /// </summary>
    private ScreenshotResult InterpretScreenshotExit(int exitCode, string target, string pluginName)
    {
        bool produced = File.Exists(target) && new FileInfo(target).Length > MinimumScreenshotBytes;

        if (exitCode == 0 && produced)
        {
            return ScreenshotResult.Success;
        }

        if (exitCode == ScreenshotCancelledExitCode)
        {
            return ScreenshotResult.Cancelled;
        }

        // A crash on exit after the screenshot was written still counts as success.
        if (exitCode > 127 && produced)
        {
            return ScreenshotResult.Success;
        }

        _logger.Log($"Screenshot for {pluginName} produced nothing (exit {exitCode})", LoggerPrefix);
        return ScreenshotResult.Failed;
    }

    /// <summary>
    /// Characters invalid in file names on the current platform become underscores, so "Comp/EQ"
    /// gives "screenshot_Comp_EQ.png" in the working directory.
    /// </summary>
    public string ScreenshotPathFor(string pluginName) =>
        Path.Combine(AppEnvironment.GetWorkingDirectory(), $"screenshot_{SanitizeFileName(pluginName)}.png");

    private static string SanitizeFileName(string pluginName) =>
        new(pluginName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());

    /// <summary>
    /// Copies the field and sets it to null before killing, so two concurrent stop calls do not
    /// both act on the same process; any error while waiting is ignored.
    /// </summary>
    public async Task StopScreenshotAsync()
    {
        var process = _screenshotProcess;
        if (process is null)
        {
            return;
        }

        _screenshotProcess = null;
        TryKill(process);

        try
        {
            await process.WaitForExitAsync().ConfigureAwait(false);
        }
        catch
        {
            // Process may already be gone.
        }
    }

    /// <summary>
    /// The process can exit between the check and the kill; that error is logged rather than
    /// thrown.
    /// </summary>
    private void TryKill(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
        catch (Exception e)
        {
            _logger.Log($"Could not stop the screenshot process: {e.Message}", LoggerPrefix);
        }
    }

    /// <summary>
    /// Outside macOS the scanner is named by file name alone; on macOS the executable sits inside
    /// the app bundle in the program directory.
    /// </summary>
    private static string ResolveScannerPath()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return "PluginScanner.exe";
        }

        return Path.Join(AppEnvironment.GetProgramDirectory(), "PluginScanner.app", "Contents", "MacOS",
            "PluginScanner");
    }

    /// <summary>
    /// A new session and a fresh activity stamp are set before the process starts, so the hang
    /// check gives it a full heartbeat window. Standard error is redirected and read by a
    /// background task, while the Exited handler records failures and frees the slot.
    /// </summary>
    private void StartScanner(string workingPath, int scannerIndex, int port)
    {
        try
        {
            // Track which session this scanner is handling
            _scannerSessions[scannerIndex] = Guid.NewGuid();
            _scannerLastActivity[scannerIndex] = DateTime.UtcNow;

            string scannerPath = ResolveScannerPath();
            string arguments = $"\"{workingPath}\" {scannerIndex} {port}";

            var newProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = scannerPath,
                    Arguments = arguments,
                    RedirectStandardOutput = false,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                },

                EnableRaisingEvents = true
            };

            newProcess.Exited += async (sender, e) =>
            {
                var proc = (Process)sender!;

                try
                {
                    // The wait makes sure the exit has fully completed before ExitCode is read.
                    if (!proc.HasExited)
                        await proc.WaitForExitAsync().ConfigureAwait(false);

                    // Exit 0 and 137 record nothing here; any other code fails the slot's current
                    // job unless it is missing or already Failed.
                    if (proc.ExitCode != 0 && proc.ExitCode != 137) // 137 = killed (hanging plugin)
                    {
                        if (!_currentScanJobs.TryGetValue(scannerIndex, out var currentScanJob) ||
                            currentScanJob == null)
                        {
                            _logger.LogError($"Scanner {scannerIndex} exited with code {proc.ExitCode}, but no job found", LoggerPrefix);
                            return;
                        }

                        // A job already marked Failed, for example by HandleActiveHangingJob, is
                        // not reported or counted again.
                        if (currentScanJob.Status == ScanStatus.Failed)
                        {
                            // Was already handled.
                            return;
                        }

                        currentScanJob.Status = ScanStatus.Failed;
                        currentScanJob.ErrorMessage = $"Scanner process exited with code: {proc.ExitCode}";

                        try
                        {
                            await ScannerDbSemaphore.WaitAsync();
                        }
                        catch (ObjectDisposedException)
                        {
                            // Disposed, we just skip this
                        }

                        try
                        {
                            await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(currentScanJob);
                        }
                        finally
                        {
                            try
                            {
                                ScannerDbSemaphore.Release();
                            }
                            catch (ObjectDisposedException)
                            {
                            }
                        }

                        _failedPluginsQueue.Enqueue(new PluginScanData
                        {
                            Name = Path.GetFileName(currentScanJob.PluginPath),
                            PluginPath = currentScanJob.PluginPath,
                            Status = ScanStatus.Failed,
                            ErrorMessage = $"Scanner process exited with code: {proc.ExitCode}",
                        });
                        CountFailed();
                        _logger.LogError(
                            $"Plugin process {scannerIndex} exited with code: {proc.ExitCode}",
                            LoggerPrefix);
                    }
                }
                finally
                {
                    // The slot is freed whatever the exit code, and the loop is woken so it can
                    // start a new process while Found jobs remain.
                    _scannerSessions[scannerIndex] = Guid.Empty;
                    _currentScanJobs[scannerIndex] = null;
                    TriggerScanCheck();
                }
            };

            _scannerProcesses.AddOrUpdate(scannerIndex, newProcess, (key, oldValue) => newProcess);
            newProcess.Start();

            // The redirected stream is read continuously, so the process does not block on a full
            // pipe; each line goes to LogScannerStderr.
            _ = Task.Run(async () =>
            {
                try
                {
                    while (!newProcess.HasExited)
                    {
                        string? line = await newProcess.StandardError.ReadLineAsync();
                        if (line is not null)
                        {
                            LogScannerStderr(scannerIndex, line);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError($"Error reading scanner {scannerIndex} error stream: {e.Message}", LoggerPrefix);
                }
            });
        }
        catch (Exception e)
        {
            // A failed start leaves the slot with a null process and empty session, so the next
            // tick treats it as free and tries again.
            _logger.LogError($"Plugin process {scannerIndex} threw exception: {e.Message}", LoggerPrefix);
            _scannerSessions[scannerIndex] = Guid.Empty;
            _scannerProcesses[scannerIndex] = null;
        }
    }

    /// <summary>
    /// Lines that parse as duplicate class warnings are logged once per pair in the order given, so
    /// "a|b" and "b|a" count as different pairs; all other lines go to the debug log.
    /// </summary>
    private void LogScannerStderr(int scannerIndex, string line)
    {
        if (!DuplicateObjcClassWarning.TryParse(line, out string? firstPath, out string? secondPath))
        {
            _logger.LogDebug($"Scanner {scannerIndex} stderr: {line}", LoggerPrefix);
            return;
        }

        // One line per pair of bundles: every plugin sharing the same copy of a framework
        // produces the same report, so reporting each of them would bury the log.
        if (_reportedDuplicateClassBinaries.TryAdd($"{firstPath}|{secondPath}", 0))
        {
            _logger.LogDebug(
                $"Scanner {scannerIndex}: {DuplicateObjcClassWarning.BundleName(firstPath)} and {DuplicateObjcClassWarning.BundleName(secondPath)} "
                + "define the same Objective-C classes (further duplicates suppressed)",
                LoggerPrefix);
        }
    }

    /// <summary>
    /// Each slot gets a loopback listener on port 0, so the operating system picks a free port,
    /// recorded at the slot's index. If binding fails, the error is logged and no accept loops
    /// start.
    /// </summary>
    private Task RunScannerCommunication(CancellationTokenSource cancellationTokenSource,
        int parallelProcessCount)
    {
        _listeners = [];

        try
        {
            for (int i = 0; i < parallelProcessCount; i++)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                _listeners.Add(l);
                _scannerPorts.Add(port);
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error binding to port: {e.Message}", LoggerPrefix);
            return Task.CompletedTask;
        }

        foreach (var listener in _listeners)
        {
            // Each listener gets its own accept loop.
            _ = Task.Run(() => WaitForScannerConnected(listener, cancellationTokenSource));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A listener handles one connection until it ends before accepting the next, so each slot's
    /// port serves one scanner connection at a time; accept errors are logged and the loop keeps
    /// going until cancellation.
    /// </summary>
    private async Task WaitForScannerConnected(TcpListener listener,
        CancellationTokenSource cancellationTokenSource)
    {
        while (!cancellationTokenSource.Token.IsCancellationRequested)
        {
            try
            {
                var client = await listener.AcceptTcpClientAsync();
                _logger.Log("Scanner connected", LoggerPrefix);
                await HandleScannerClient(client, cancellationTokenSource);
            }
            catch (Exception e)
            {
                _logger.LogError($"Error waiting for scanner connection: {e.Message}", LoggerPrefix);
            }
        }
    }

    /// <summary>
    /// Each frame is a 4-byte little-endian length followed by that many UTF-8 bytes; after the
    /// full body arrives, a single byte 1 is sent back as acknowledgement and the payload is then
    /// handled. Handling errors other than disconnects are logged and the next frame is read.
    /// </summary>
    private async Task HandleScannerClient(TcpClient client, CancellationTokenSource cancellationTokenSource)
    {
        using (client)
        await using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (client.Connected && !cancellationTokenSource.Token.IsCancellationRequested)
                {
                    byte[] lengthBuffer = new byte[4];
                    int bytesRead;

                    try
                    {
                        // Reads until all four bytes are in, however the prefix was split on the way.
                        bytesRead = await stream.ReadAtLeastAsync(lengthBuffer, lengthBuffer.Length, false, cancellationTokenSource.Token);
                    }
                    catch (IOException ex) when (IsSocketDisconnected(ex))
                    {
                        _logger.Log("Scanner client disconnected gracefully", LoggerPrefix);
                        break;
                    }

                    // Fewer than four bytes means the stream ended before a complete length
                    // prefix.
                    if (bytesRead < lengthBuffer.Length)
                    {
                        _logger.Log("Scanner client closed connection", LoggerPrefix);
                        break;
                    }

                    // The prefix bytes 10 27 00 00 read on a little-endian host give 10,000.
                    int messageLength = BitConverter.ToInt32(lengthBuffer, 0);
                    if (!BitConverter.IsLittleEndian)
                    {
                        messageLength = IPAddress.NetworkToHostOrder(messageLength);
                    }

                    if (messageLength <= 0 || messageLength > MaxMessageLength)
                    {
                        _logger.LogError($"Invalid message length: {messageLength}", "");
                        break;
                    }

                    byte[] buffer = new byte[messageLength];
                    int totalBytesRead = 0;

                    // Reads until the declared length is complete; a read of zero bytes means the
                    // peer closed mid-message and the connection is dropped.
                    while (totalBytesRead < messageLength)
                    {
                        int toRead = Math.Min(NetworkChunkSize, messageLength - totalBytesRead);
                        int chunkBytesRead = 0;

                        try
                        {
                            chunkBytesRead = await stream.ReadAsync(buffer, totalBytesRead, toRead, cancellationTokenSource.Token);
                        }
                        catch (IOException ex) when (IsSocketDisconnected(ex))
                        {
                            _logger.Log($"Scanner client disconnected while receiving message. Expected: {messageLength}, Received: {totalBytesRead}", LoggerPrefix);
                            return;
                        }

                        if (chunkBytesRead == 0)
                        {
                            _logger.LogWarning($"Client disconnected before full message received. Expected: {messageLength}, Received: {totalBytesRead}", LoggerPrefix);
                            return;
                        }

                        totalBytesRead += chunkBytesRead;
                    }

                    string payload = Encoding.UTF8.GetString(buffer, 0, totalBytesRead);

                    try
                    {
                        // The acknowledgement goes out before the payload is handled, so the
                        // scanner is not kept waiting on database work.
                        await stream.WriteAsync(new byte[] { 1 }, 0, 1, cancellationTokenSource.Token);
                    }
                    catch (IOException ex) when (IsSocketDisconnected(ex))
                    {
                        _logger.Log("Scanner client disconnected before ACK could be sent", LoggerPrefix);
                        break;
                    }

                    try
                    {
                        await HandleScannerPayload(stream, payload);
                    }
                    catch (IOException ex) when (IsSocketDisconnected(ex))
                    {
                        _logger.Log("Scanner client disconnected during processing", LoggerPrefix);
                        break;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("Error in handling scanner: " + e.Message, LoggerPrefix);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Log("Scanner client handling cancelled", LoggerPrefix);
            }
            catch (ObjectDisposedException)
            {
                _logger.Log("Scanner client handling stopped due to disposed object", LoggerPrefix);
            }
            catch (Exception e)
            {
                _logger.LogError("Error handling scanner client: " + e.Message, LoggerPrefix);
            }
        }
    }

    /// <summary>
    /// Only these socket error codes count as a disconnect; any other IOException reaches the outer
    /// handler, which logs it and closes the connection.
    /// </summary>
    private bool IsSocketDisconnected(IOException ex)
    {
        if (ex.InnerException is SocketException se)
        {
            return se.SocketErrorCode switch
            {
                SocketError.ConnectionReset or
                    SocketError.ConnectionAborted or
                    SocketError.Shutdown or
                    SocketError.NetworkReset or
                    SocketError.TimedOut or
                    SocketError.OperationAborted => true,
                _ => false
            };
        }

        return false;
    }

    /// <summary>
    /// A payload reads "identity␟TYPE" or "identity␟TYPE␟data", split on U+001F; "2␟DATA␟{json}" is
    /// slot 2, type DATA, with the JSON as data. Data is taken only when there are exactly three
    /// parts.
    /// </summary>
    private async Task HandleScannerPayload(NetworkStream stream, string message)
    {
        message = message.TrimEnd('\0');
        string[] parts = message.Split('\u001F');

        if (parts.Length < 2)
        {
            return;
        }

        // Messages with a non-numeric identity, or one outside 0 to ParallelScannerProcesses - 1,
        // are dropped without a reply.
        if (!int.TryParse(parts[0], out int identity) || identity < 0 ||
            identity >= _scannerSettings.ParallelScannerProcesses)
        {
            return;
        }

        string type = parts[1];
        string data = "";

        if (parts.Length == 3)
        {
            data = parts[2];
        }

        // Any accepted message counts as a heartbeat for the hang check.
        _scannerLastActivity[identity] = DateTime.UtcNow;

        switch (type)
        {
            // READY asks for the first job, DATA reports a result without asking for more,
            // PLUGIN_DONE closes a bundle and asks for the next job, BUNDLE marks the current job
            // as a bundle, ERROR records a failure and asks for the next job, and DONE is only
            // logged.
            case "READY":
                if (!_registeredIdentities.Contains(identity))
                {
                    _registeredIdentities.Add(identity);
                }
                await SendNextPluginToScanner(stream, identity);
                break;
            case "DATA":
                await ParsePluginScanDataFromScanner(data, identity);
                break;
            case "PLUGIN_DONE":
                if (IsCurrentPluginABundle(identity))
                {
                    await SetBundleDone(identity);
                }

                await SendNextPluginToScanner(stream, identity);
                break;
            case "BUNDLE":
                await SetCurrentPluginAsBundle(identity);
                break;
            case "ERROR":
                await ParseFailedPluginScanDataFromScanner(data, identity);
                await SendNextPluginToScanner(stream, identity);
                break;
            case "DONE":
                _logger.Log($"Scanner {identity} done", LoggerPrefix);
                break;
            default:
                _logger.LogWarning($"Unknown payload from scanner: {message}", LoggerPrefix);
                break;
        }
    }

    /// <summary>
    /// Pops the next job under the semaphore, makes it the slot's current job, stamps it with the
    /// slot's session and index, stores that in a second semaphore section, and sends a SCAN
    /// message with the path. With no job left, the shown plugin name moves to any other slot's
    /// running job and DONE is sent. A failed write is logged, not thrown.
    /// </summary>
    private async Task SendNextPluginToScanner(NetworkStream stream, int identity)
    {
        await ScannerDbSemaphore.WaitAsync();
        PluginScanJob? nextPlugin;
        try
        {
            nextPlugin = await _scannerDatabaseService.PopNextPluginToScan();
        }
        finally
        {
            ScannerDbSemaphore.Release();
        }

        if (nextPlugin != null)
        {
            _scanState.CurrentPlugin = Path.GetFileName(nextPlugin.PluginPath);
            FireProgress();
            _currentScanJobs[identity] = nextPlugin;
            _scannerLastActivity[identity] = DateTime.UtcNow;

            // A slot with no session entry stamps the job with Guid.Empty.
            nextPlugin.SessionId = _scannerSessions.TryGetValue(identity, out var sessionId) ? sessionId : Guid.Empty;
            nextPlugin.ScannerId = identity;
            await ScannerDbSemaphore.WaitAsync();
            try
            {
                await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(nextPlugin);
            }
            finally
            {
                ScannerDbSemaphore.Release();
            }

            var scanMessage = new ScannerMessage
            {
                Identity = identity,
                Header = "SCAN",
                Payload = nextPlugin.PluginPath
            };

            byte[] buffer = scanMessage.ToBuffer();

            try
            {
                await stream.WriteAsync(buffer);
            }
            catch (Exception e)
            {
                _logger.LogError($"Error sending plugin to scanner {identity}: {e.Message}", LoggerPrefix);
            }

            _logger.Log($"Sent plugin to scanner {identity}: {Path.GetFileName(nextPlugin.PluginPath)}", LoggerPrefix);
        }
        else
        {
            foreach (var kvp in _currentScanJobs)
            {
                if (kvp.Value != null)
                {
                    _scanState.CurrentPlugin = Path.GetFileName(kvp.Value.PluginPath);
                    break;
                }
            }
            var doneMessage = new ScannerMessage { Identity = identity, Header = "DONE", Payload = "" };
            byte[] buffer = doneMessage.ToBuffer();

            try
            {
                await stream.WriteAsync(buffer);
            }
            catch (Exception e)
            {
                _logger.LogError($"Error sending done to scanner {identity}: {e.Message}", LoggerPrefix);
            }
        }
    }

    /// <summary>
    /// For a bundle the result is tagged with the bundle's file name and the job stays open, to be
    /// counted once by SetBundleDone on PLUGIN_DONE; for any other plugin the first DATA counts it
    /// as scanned and stores it as Finished. A null deserialisation result is dropped uncounted; an
    /// exception sends the same text to the failure path.
    /// </summary>
    private async Task ParsePluginScanDataFromScanner(string pluginData, int id)
    {
        try
        {
            if (!_currentScanJobs.TryGetValue(id, out var currentJobOrNull) || currentJobOrNull == null)
            {
                _logger.LogError($"Error parsing plugin data from scanner: No current scan job for id {id}", LoggerPrefix);
                return;
            }

            var currentScanJob = currentJobOrNull.Clone();
            var plugin = JsonConvert.DeserializeObject<PluginScanData>(pluginData);
            if (plugin == null)
            {
                return;
            }

            // The first result ends the one-scanner warm-up.
            _firstResultSeen = true;

            if (currentScanJob.IsBundle)
            {
                plugin.BundleName = Path.GetFileName(currentScanJob.PluginPath);
            }
            else
            {
                CountScanned();
                currentScanJob.Status = ScanStatus.Finished;
                currentScanJob.Timestamp = DateTime.UtcNow;

                await ScannerDbSemaphore.WaitAsync();
                try
                {
                    await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(currentScanJob);
                }
                catch (Exception e)
                {
                    _logger.LogError(
                        $"Error updating plugin scan data status for {currentScanJob.PluginPath}: {e.Message}",
                        LoggerPrefix);
                }
                finally
                {
                    ScannerDbSemaphore.Release();
                }

                // The loop gets a nudge rather than waiting out its idle tick.
                TriggerScanCheck();
            }

            // The result takes the path of the slot's job, not any path the scanner reported.
            plugin.PluginPath = currentScanJob.PluginPath;

            // Plugins do not alway have to give default values for all parameters but to be compatible with our standard
            // the missing default values get seet to 0.0 manually here
            if (plugin.Parameters != null)
            {
                var paramsWithoutDefaultValue = plugin.Parameters.Where(p => p.DefaultValue == null);
                foreach (var param in paramsWithoutDefaultValue)
                {
                    param.DefaultValue = "0.0";
                }
            }

            // Queued here; the events are raised later by DrainQueuesAsync.
            _scannedPluginsQueue.Enqueue(plugin);
            _logger.Log($"Parsed plugin data from scanner: {plugin.Name} {plugin.Version} by {plugin.Vendor} ({plugin.Format})", LoggerPrefix);
        }
        catch (Exception ex)
        {
            var length = pluginData.Length;
            _logger.LogError($"Error parsing plugin data from scanner with size: {length} - {ex.Message}", LoggerPrefix);
            await ParseFailedPluginScanDataFromScanner(pluginData, id);
        }
    }

    /// <summary>
    /// "Could not load: /p/Foo.vst3" gives error "Could not load" and name "Foo"; "A: B: /p/X.vst3"
    /// gives error "A" and name "X". The job object held for the slot is marked Failed, counted and
    /// stored, so a later non-zero exit of the process does not report it again.
    /// </summary>
    private async Task ParseFailedPluginScanDataFromScanner(string pluginData, int id)
    {
        try
        {
            if (!_currentScanJobs.TryGetValue(id, out PluginScanJob? currentScanJob) || currentScanJob == null)
            {
                _logger.LogError($"Error parsing failed plugin data: No current scan job for id {id}", LoggerPrefix);
                return;
            }

            // The error text is expected as "message: path"; without the separator the whole text
            // stands for both.
            string[] parts = pluginData.Split(": ");
            var plugin = new PluginScanData
            {
                PluginPath = currentScanJob.PluginPath,
                Name = Path.GetFileNameWithoutExtension(parts[^1]),
                ErrorMessage = parts[0],
            };

            CountFailed();

            currentScanJob.Status = ScanStatus.Failed;
            currentScanJob.ErrorMessage = plugin.ErrorMessage;
            currentScanJob.Timestamp = DateTime.UtcNow;

            await ScannerDbSemaphore.WaitAsync();
            try
            {
                await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(currentScanJob);
            }
            finally
            {
                ScannerDbSemaphore.Release();
            }

            _failedPluginsQueue.Enqueue(plugin);
            TriggerScanCheck();

            _logger.Log($"Marked failed plugin {Path.GetFileName(plugin.PluginPath)}: {plugin.ErrorMessage}", LoggerPrefix);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error parsing failed plugin data from scanner: {ex.Message}. Data: {pluginData}", LoggerPrefix);
        }
    }

    /// <summary>
    /// Persists the bundle flag; from then on the slot's DATA messages are gathered under the
    /// bundle until PLUGIN_DONE.
    /// </summary>
    private async Task SetCurrentPluginAsBundle(int id)
    {
        try
        {
            if (!_currentScanJobs.TryGetValue(id, out PluginScanJob? currentScanJob) || currentScanJob == null)
            {
                return;
            }

            currentScanJob.IsBundle = true;
            await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(currentScanJob);
        }
        catch (Exception e)
        {
            _logger.LogError($"Error setting plugin as bundle: {e.Message}", LoggerPrefix);
        }
    }

    /// <summary>
    /// A bundle counts as one scanned plugin however many results it produced: three DATA messages
    /// raise three PluginScanned events but add one to ScannedCount.
    /// </summary>
    private async Task SetBundleDone(int id)
    {
        try
        {
            if (!_currentScanJobs.TryGetValue(id, out PluginScanJob? currentScanJob) || currentScanJob == null)
            {
                return;
            }

            CountScanned();
            currentScanJob.Status = ScanStatus.Finished;
            currentScanJob.Timestamp = DateTime.UtcNow;

            await ScannerDbSemaphore.WaitAsync();
            try
            {
                await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(currentScanJob);
            }
            finally
            {
                ScannerDbSemaphore.Release();
            }

            TriggerScanCheck();
        }
        catch (Exception e)
        {
            _logger.LogError($"Error setting bundle as done: {e.Message}", LoggerPrefix);
        }
    }

    /// <summary>
    /// An empty slot is never a bundle.
    /// </summary>
    private bool IsCurrentPluginABundle(int id)
    {
        if (!_currentScanJobs.TryGetValue(id, out PluginScanJob? job))
        {
            return false;
        }

        return job != null && job.IsBundle;
    }

    /// <summary>
    /// Cancels the slot sources, kills the screenshot process and every live scanner, stops the
    /// listeners, and cancels the main source last, which ends the scan loop, the drain and the
    /// accept loops. Killing scanners fires their Exited handlers, which free the slots.
    /// </summary>
    public void StopScanning()
    {
        // Cancel all cancellation token sources
        _scannerCancellationTokenSources.ForEach(cts => cts.Cancel());

        var screenshotProcess = _screenshotProcess;
        if (screenshotProcess is not null)
        {
            _screenshotProcess = null;
            TryKill(screenshotProcess);
        }

        // Kill all processes
        if (_scannerProcesses != null)
        {
            try
            {
                foreach (var process in _scannerProcesses.Values)
                {
                    if (process != null && !process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Just ignore - the process has exited since we started to end it
            }
            catch (Exception e)
            {
                _logger.LogError($"Error stopping scanner: {e.Message}", LoggerPrefix);
            }
        }

        // Stop all listeners
        if (_listeners != null)
        {
            foreach (var listener in _listeners)
            {
                try
                {
                    listener?.Stop();
                }
                catch (Exception e)
                {
                    _logger.LogError($"Error stopping listener: {e.Message}", LoggerPrefix);
                }
            }
        }

        _scannerTaskCancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Appends one location; files are discovered again on the next loop tick, which is started at
    /// once.
    /// </summary>
    public void SetPluginLocation(string pluginLocation)
    {
        lock (_pluginLocationsGate)
        {
            _pluginLocationsVst3.Add(pluginLocation);
        }

        _rediscoverPluginsRequested = true;
        TriggerScanCheck();
    }

    // Pending scans follow at the next tick of the scan loop.
    public Task SetPluginLocationsAsync(IEnumerable<string> pluginLocations)
    {
        // Replaces every location with the given list.
        lock (_pluginLocationsGate)
        {
            _pluginLocationsVst3.Clear();
            _pluginLocationsVst3.AddRange(pluginLocations);
        }

        _rediscoverPluginsRequested = true;
        TriggerScanCheck();

        return Task.CompletedTask;
    }

    /// <summary>
    /// On Windows every *.vst3 file under each existing location is taken; elsewhere every *.vst3
    /// directory with a Contents folder, plus entries from the listing helper in the program
    /// directory. Known bundles come first in the result, otherwise insertion order is kept because
    /// OrderBy is stable.
    /// </summary>
    private async Task GetPluginPaths()
    {
        // Snapshot under lock: settings can change while a scan is walking directories,
        // and enumerating the list directly kills the loop with "collection modified".
        string[] locations;
        lock (_pluginLocationsGate)
        {
            locations = _pluginLocationsVst3.ToArray();
        }

        if (locations.Length == 0)
        {
            _pluginFiles = Array.Empty<PluginFile>();
            return;
        }

        try
        {
            var files = new Dictionary<string, string?>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                foreach (var pluginPath in locations.Where(Directory.Exists)
                             .Select(directory => Directory.GetFiles(directory, "*.vst3", SearchOption.AllDirectories))
                             .SelectMany(pluginPaths => pluginPaths))
                {
                    try
                    {
                        string version = GetVersion(pluginPath);
                        // TryAdd keeps the first version seen when overlapping locations yield the
                        // same path.
                        files.TryAdd(pluginPath, version);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                foreach (var vst3Path in locations.Where(Directory.Exists)
                             .SelectMany(dir => Directory.GetDirectories(dir, "*.vst3", SearchOption.AllDirectories))
                             .Where(vst3 => Directory.Exists(Path.Combine(vst3, "Contents"))))
                {
                    try
                    {
                        string version = GetVersion(vst3Path);
                        // A path already added from an overlapping location throws here, and the
                        // empty catch keeps the first entry.
                        files.Add(vst3Path, version);
                    }
                    catch
                    {
                    }
                }

                // .vst3 bundles nested inside a .component bundle's Contents/Resources are
                // dropped, so they are not scanned separately.
                foreach (string file in files
                             .Where(file => file.Key.EndsWith(".vst3") &&
                                            file.Key.Contains(".component/Contents/Resources")).Select(file => file.Key)
                             .ToList())
                {
                    files.Remove(file);
                }

                string auListerPath = Path.Combine(AppEnvironment.GetProgramDirectory(), "AULister");
                if (File.Exists(auListerPath))
                {
                    var auListerStartInfo = new ProcessStartInfo
                    {
                        FileName = auListerPath,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    using var process = new Process { StartInfo = auListerStartInfo };

                    process.Start();
                    // stderr is drained alongside, so the helper never blocks on a full pipe; lines
                    // of stdout starting with the Audio Unit prefix are "path|version".
                    _ = process.StandardError.ReadToEndAsync();
                    var output = await process.StandardOutput.ReadToEndAsync();

                    var lines = output.Split('\n');
                    foreach (var line in lines)
                    {
                        if (!string.IsNullOrWhiteSpace(line) && line.StartsWith(AuPrefix))
                        {
                            var parts = line.Split('|');
                            string auPath = parts[0];
                            string? version = parts.Length > 1 ? parts[1] : null;
                            files.TryAdd(auPath, version);
                        }
                    }
                }
                else
                {
                    _logger.LogError("AULister not found", LoggerPrefix);
                }
            }

            _pluginFiles = files
                .Select(file => new PluginFile
                {
                    Path = file.Key,
                    Version = file.Value ?? string.Empty
                })
                .OrderBy(file => !KnownBundles.IsKnownBundle(file.Path) ? 1 : 0)
                .ToList();
        }
        catch (Exception e)
        {
            // On failure _pluginFiles keeps the list from the previous discovery.
            _logger.LogError("Error scanning plugins: " + e.Message, LoggerPrefix);
        }
    }

    private const string AuPrefix = "audiounit://";

    /// <summary>
    /// Any exception yields an empty string, which HandleVersionMismatch treats as unknown rather
    /// than changed.
    /// </summary>
    private string GetVersion(string pluginPath)
    {
        try
        {
            // Info.plist, then moduleinfo.json, then on Windows the binary's file version info.
            var finalVersion =
                PluginFileVersionHelper.TryGetVersionFromInfoPlist(pluginPath)
                ?? PluginFileVersionHelper.TryGetVersionFromModuleInfo(pluginPath)
                ?? (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    ? PluginFileVersionHelper.TryGetVersionFromWindowsBinary(pluginPath)
                    : null)
                ?? string.Empty;

            return finalVersion;
        }
        catch
        {
            return string.Empty;
        }
    }


    public List<string> GetRemovedPlugins(List<string> pluginPaths, List<string> existingAuPaths)
    {
        return pluginPaths
            .Where(pluginPath =>
                (!File.Exists(pluginPath) &&
                 !Directory.Exists(pluginPath) &&
                 !pluginPath.StartsWith(AuPrefix))
                || (pluginPath.StartsWith(AuPrefix) && existingAuPaths.Count > 0 &&
                    !existingAuPaths.Contains(pluginPath)))
            .ToList();
    }

    /// <summary>
    /// Cancels the main source, runs StopScanning, then disposes the slot sources; the _disposed
    /// flag makes repeat calls, including the finalizer's, return at once.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        try
        {
            _scannerTaskCancellationTokenSource.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // CancellationTokenSource was already disposed elsewhere; nothing to cancel.
        }

        StopScanning();

        foreach (CancellationTokenSource cts in _scannerCancellationTokenSources)
        {
            try
            {
                cts.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // Already disposed by another path; this can race with finalization.
            }
        }
    }

    // A plugin that could not be settled when its rescan was asked for stays in this
    // dictionary until it can: this runs on every tick of the scan loop.
    private async Task RequeueRescansThatHadToWait()
    {
        // Keys is a snapshot, so entries can be removed while iterating.
        foreach (string pluginPath in _rescanWhenFinished.Keys)
        {
            PluginScanJob? job = await _scannerDatabaseService.GetPluginScanJobByPath(pluginPath);
            if (job is null)
            {
                _rescanWhenFinished.TryRemove(pluginPath, out _);
                continue;
            }

            // True means the plugin is still mid-scan and its rescan must keep waiting.
            bool Dispatchable(ScanStatus status)
            {
                switch (status)
                {
                    case ScanStatus.Scanning:
                    case ScanStatus.ScanningStarted:
                        return true;
                    default:
                        return false;
                }
            }

            if (!Dispatchable(job.Status))
            {
                // The entry is removed before the rescan call, which adds it back only if the
                // plugin has gone mid-scan again.
                _rescanWhenFinished.TryRemove(pluginPath, out _);
                await RescanPluginByPath(pluginPath);
            }
        }
    }

    /// <summary>
    /// An unknown path is ignored and a mid-scan plugin waits in _rescanWhenFinished. A settled
    /// plugin is taken off its counter, clamped at zero, and returned to Found: a Failed plugin
    /// with FailedCount 3 leaves it at 2. A plugin not yet settled keeps its status, but the loop
    /// still enters the Rescan state, which keeps its 10-second tick, and is woken.
    /// </summary>
    public async Task RescanPluginByPath(string pluginPath)
    {
        PluginScanJob? pluginJobInDb = await _scannerDatabaseService.GetPluginScanJobByPath(pluginPath);

        if (pluginJobInDb is null)
        {
            return;
        }

        if (pluginJobInDb.Status is ScanStatus.Scanning or ScanStatus.ScanningStarted)
        {
            _rescanWhenFinished[pluginPath] = 0;
            _logger.Log($"{Path.GetFileName(pluginPath)} is mid-scan — its rescan waits for that to finish", LoggerPrefix);
            return;
        }

        if (pluginJobInDb.Status >= ScanStatus.Finished)
        {
            if (pluginJobInDb.Status == ScanStatus.Failed)
            {
                _scanState.FailedCount = Math.Max(0, _scanState.FailedCount - 1);
            }
            else
            {
                _scanState.ScannedCount = Math.Max(0, _scanState.ScannedCount - 1);
            }

            pluginJobInDb.Status = ScanStatus.Found;
            await _scannerDatabaseService.UpdatePluginScanDataStatusAndError(pluginJobInDb);
        }

        _scanCompletionHandled = false;
        _scanState.CurrentPlugin = Path.GetFileName(pluginPath);
        FireProgress();
        _scanState.State = ScannerState.Rescan;
        TriggerScanCheck();
    }
}
