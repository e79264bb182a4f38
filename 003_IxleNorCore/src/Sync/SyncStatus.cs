namespace IxleNor.Core.Sync;

/// <summary>
/// Local sync-flag on a plugin — what the cloud-sync pass should do with it.
/// </summary>
public enum SyncStatus
{
    /// <summary>Default state — not yet examined by the cloud-sync pass.</summary>
    NotChecked,

    /// <summary>Examined and confirmed to be in the cloud.</summary>
    Checked,

    /// <summary>An upload was attempted but failed.</summary>
    FailedUpload,

    /// <summary>The user opted this plugin out of cloud sync.</summary>
    DontSync,

    /// <summary>
    /// A plugin in this state is tried again the next time the app starts.
    /// </summary>
    TryAgainOnRestart
}
