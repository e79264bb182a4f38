namespace IxleNor.Core.Sync;

/// <summary>
/// The client's side of the progress channel: what the ledger's states mean to a
/// user waiting on their plugin. No presentation — the app composes the sentence
/// from these facts and its own messages.
/// </summary>
public static class CloudSyncProgress
{
    /// <summary>
    /// True for the queued and processing states the daemon keeps re-polling.
    /// </summary>
    public static bool IsInFlight(CloudSyncState state) => state switch
    {
        CloudSyncState.Queued
            or CloudSyncState.Pending
            or CloudSyncState.Processing => true,
        _ => false,
    };
}
