using System;

namespace IxleNor.Core.Scanner;

/// <summary>Live progress of a background plugin scan, polled by the UI.</summary>
public record ScanProgress(string CurrentPlugin, int Processed, int Total)
{
    /// <summary>
    /// Integer percent, capped at 100 when Processed exceeds Total; 0 while Total is unknown, e.g.
    /// 7 of 9 gives 77.
    /// </summary>
    public int Percent => Total > 0 ? Math.Min(100, Processed * 100 / Total) : 0;
}
