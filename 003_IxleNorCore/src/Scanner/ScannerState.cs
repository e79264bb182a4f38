namespace IxleNor.Core.Scanner;

/// <summary>
/// Stored values; the numbers must stay fixed.
/// </summary>
public enum ScanStatus
{
    // Scan job has been found, scanning hasn't yet started.
    Found = 0,

    // Scan job is waiting in a queue to be started.
    Queued = 1,

    Scanning = 2,
    Scanned = 3,
    ScannedWithError = 4,
    Parsed = 5,
    ParsedWithError = 6,
    Deleted = 7,

    // Everything below Finished counts as pending.
    ScanningStarted = 8,
    Finished = 9,
    FinishedWithVulnerabilities = 10,
    Failed = 11,
    FailedWithVulnerabilities = 12,
    PendingDeletion = 13
}

/// <summary>
/// Overall state of the scanner.
/// </summary>
public enum ScannerState
{
    Idle,
    Scanning,
    Done,
    Rescan,
    Initializing
}

/// <summary>
/// Stored values; ForceRemapping is set to 6 on purpose.
/// </summary>
public enum ScanJobStatus
{
    Queued = 0,
    QueuedForMapping = 1,
    InProgress = 2,
    Completed = 3,
    Failed = 4,
    NotFound = 5,

    // Mapping-only run against a plugin whose structure is already known.
    ForceRemapping = 6
}
