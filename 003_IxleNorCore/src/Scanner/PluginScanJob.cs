namespace IxleNor.Core.Scanner;

/// <summary>
/// One plugin file in the scan queue and how far its scan has come.
/// </summary>
public class PluginScanJob
{
    public int Id { get; set; }
    public string PluginPath { get; set; } = string.Empty;
    public string? PluginSystemVersion { get; set; }
    public ScanStatus Status { get; set; }
    public bool IsBundle { get; set; }
    public DateTime Timestamp { get; set; }
    public int ScannerId { get; set; }
    public Guid? SessionId { get; set; }
    public string? ErrorMessage { get; set; }

    public PluginScanJob Clone() => (PluginScanJob)MemberwiseClone();
}
