using IxleNor.Core.Devices;

namespace IxleNor.Core.Settings;

/// <summary>
/// The user's preferences, bound from appsettings.json and saved back to it.
/// </summary>
public class Settings
{
	public LedIntensity LedIntensity { get; set; } = LedIntensity.Medium;
	public List<string> PluginFolders { get; set; } = [];
	public bool UseDefaultPluginFolders { get; set; } = true;
	public string? GarrotiaDatabasePath { get; set; }
}
