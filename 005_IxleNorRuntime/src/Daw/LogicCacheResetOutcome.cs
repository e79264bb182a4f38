namespace IxleNor.Runtime.Daw;

/// <summary>
/// What <see cref="LogicControlSurfaceCacheFile.RemoveSurfaces"/> did to Logic's cache.
/// </summary>
public enum LogicCacheResetOutcome {
    LogicIsOpen,
    NothingToRemove,
    Failed,
    Removed
}
