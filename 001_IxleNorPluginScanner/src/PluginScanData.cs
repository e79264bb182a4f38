using IxleNor.Core.Parameters;
using IxleNor.Core.Scanner;

namespace IxleNor.PluginScanner;

/// <summary>
/// What the scanner process reports for one plugin (the JSON of its DATA message), or why it
/// could not scan it.
/// </summary>
public class PluginScanData
{
    public string Name { get; set; } = string.Empty;
    public string PluginPath { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
    public string? BundleName { get; set; }
    public string Vendor { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Format { get; set; } = string.Empty;

    /// <summary>The VST3 class id, stored as Plugin.Identifier.</summary>
    public string Identifier { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public ScanStatus Status { get; set; }
    public List<Parameter>? Parameters { get; set; }
}
