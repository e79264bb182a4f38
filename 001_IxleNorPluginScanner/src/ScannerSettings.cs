namespace IxleNor.PluginScanner;

public record ScannerSettings(
    int ParallelScannerProcesses,
    int ScannerHeartbeatTimeoutSeconds,
    List<string> Vst3PluginLocations)
{
    /// <summary>
    /// Resolve the effective parallel scanner process count.
    /// If the configured value is explicitly set (>0), use it as-is.
    /// Otherwise auto-detect: leave two processors free, clamped to between 2 and 8.
    /// </summary>
    public static int ResolveParallelProcesses(int configured)
    {
        // Zero or negative means auto-detect; for example 16 processors give 8 after clamping, and
        // 3 processors give 2 because the floor is 2.
        if (configured <= 0)
            return Math.Clamp(Environment.ProcessorCount - 2, 2, 8);

        return configured;
    }
}
