namespace IxleNor.Core.Scanner;

/// <summary>
/// Lightweight state for a scan operation
/// </summary>
public class ScanState
{
	public int TotalPlugins { get; set; }
	public int ScannedCount { get; set; }
	/// <summary>
	/// Counted apart from ScannedCount.
	/// </summary>
	public int FailedCount { get; set; }
	/// <summary>
	/// Null when no plugin is being scanned.
	/// </summary>
	public string? CurrentPlugin { get; set; }
	public ScannerState State { get; set; }
}
