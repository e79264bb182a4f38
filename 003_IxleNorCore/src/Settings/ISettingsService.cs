namespace IxleNor.Core.Settings;

/// <summary>
/// UserId and Online can be set from outside.
/// </summary>
public interface ISettingsService
{
	Guid UserId { get; set; }
	bool Online { get; set; }

	event EventHandler<Settings>? SettingsChanged;

	/// <summary>
	/// Fires when the signed-in user's cloud features are (re)detected. True = signed in and
	/// entitled to cloud services; false = signed out or not entitled.
	/// </summary>
	event EventHandler<bool>? CloudStatusChanged;

	/// <summary>
	/// Folders to search for VST3 plugins.
	/// </summary>
	List<string> GetVst3PluginLocations();
	Settings LoadPreferences();
	void Logout();
	void SavePreferences(Settings settings);
	void SetGarrotiaSerialNumber(string serialNumber);
	void UpdateSettingsChanged();
}
