namespace IxleNor.Core.Daw.Cubase;

/// <summary>
/// Classifies a detected Cubase device plugin.
/// </summary>
public static class CubaseInternalPlugins
{
    public const string Vendor = "Steinberg Media Technologies";

    /// <summary>
    /// Null gives false; surrounding whitespace and letter case are ignored when comparing.
    /// </summary>
    public static bool IsInternalVendor(string? vendor) =>
        string.Equals(vendor?.Trim(), Vendor, StringComparison.OrdinalIgnoreCase);
}
