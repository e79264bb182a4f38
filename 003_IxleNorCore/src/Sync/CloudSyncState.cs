namespace IxleNor.Core.Sync;

/// <summary>
/// State of a plugin sync to the public cloud catalogue.
/// </summary>
public enum CloudSyncState
{
    /// <summary>Default state — a plugin not yet offered for publish.</summary>
    NotSynced,

    /// <summary>The plugin's data is waiting for upload.</summary>
    Pending,

    /// <summary>The plugin was included in a batch sent to the queue.</summary>
    SentToQueue,

    /// <summary>Cloud has accepted and enqueued the upload.</summary>
    Queued,

    /// <summary>Cloud is processing the upload.</summary>
    Processing,

    /// <summary>Processed successfully.</summary>
    Completed,

    /// <summary>Processed, with warnings — partly usable.</summary>
    CompletedWithIssues,

    /// <summary>Processing failed in cloud.</summary>
    FailedInCloud,

    /// <summary>The result could not be fetched or read.</summary>
    FailedFetching,

    /// <summary>The plugin was not found in the cloud.</summary>
    NotInCloud,
}
