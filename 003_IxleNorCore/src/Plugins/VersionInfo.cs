namespace IxleNor.Core.Plugins;

/// <summary>
/// A plugin's full version, as four numeric components.
/// </summary>
public class VersionInfo
{
    public int Major { get; set; }

    public int Minor { get; set; }

    public int Build { get; set; }

    public int Revision { get; set; }

    /// <summary>
    /// The version as <c>Major.Minor.Build.Revision</c>.
    /// </summary>
    public string GetVersionString() => $"{Major}.{Minor}.{Build}.{Revision}";
}
