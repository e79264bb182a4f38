/*
 * Keeps the settings in memory, bound from configuration at construction, and persists them as
 * indented JSON in appsettings.json in the working directory. The file is written at startup only
 * when it is missing, and again on each SavePreferences call. Saving does not raise
 * SettingsChanged; listeners hear of changes only when UpdateSettingsChanged is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using IxleNor.Core.Platform;
using IxleNor.Core.Settings;

namespace IxleNor.Runtime.Settings;

public class JsonSettingsService : ISettingsService
{
    private Core.Settings.Settings _settings;
    private readonly string _settingsPath;
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public JsonSettingsService(IConfiguration configuration)
    {
        // This must be assigned before LoadOrCreate runs, because that method checks and writes
        // this path.
        _settingsPath = Path.Combine(AppEnvironment.GetWorkingDirectory(), "appsettings.json");
        _settings = LoadOrCreate(configuration);
    }

    public bool Online { get; set; }
    public Guid UserId { get; set; }

    public event EventHandler<Core.Settings.Settings>? SettingsChanged;
    public event EventHandler<bool>? CloudStatusChanged;

    public Core.Settings.Settings LoadPreferences()
    {
        return _settings;
    }

    /// <summary>
    /// This overwrites the whole file with the given object and replaces the in-memory copy without
    /// notifying listeners.
    /// </summary>
    public void SavePreferences(Core.Settings.Settings settings)
    {
        _settings = settings;
        File.WriteAllText(_settingsPath, JsonSerializer.Serialize(settings, JsonOptions));
    }

    public List<string> GetVst3PluginLocations()
    {
        var locations = new List<string>();

        if (_settings.UseDefaultPluginFolders)
        {
            locations.AddRange(AppEnvironment.GetDefaultVst3PluginsDirectories());
        }

        locations.AddRange(_settings.PluginFolders);

        // Linux paths are case-sensitive, so they are compared ordinally there. Elsewhere,
        // "C:\VST3" and "c:\vst3" collapse to the first one seen, so the default folders win over
        // user folders.
        var comparer = RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
            ? StringComparer.Ordinal
            : StringComparer.OrdinalIgnoreCase;

        return locations
            .Where(static p => !string.IsNullOrWhiteSpace(p))
            .Distinct(comparer)
            .ToList();
    }

    public void UpdateSettingsChanged()
    {
        SettingsChanged?.Invoke(this, _settings);
    }

    public void Logout()
    {
    }

    public void SetGarrotiaSerialNumber(string serialNumber)
    {
    }

    private Core.Settings.Settings LoadOrCreate(IConfiguration configuration)
    {
        // Binding can return null when configuration has no values, so defaults are used instead.
        var settings = configuration.Get<Core.Settings.Settings>() ?? new Core.Settings.Settings();

        // An existing file is left untouched, so a database path filled in here is only saved on
        // first run.
        if (!File.Exists(_settingsPath))
        {
            if (string.IsNullOrEmpty(settings.GarrotiaDatabasePath))
            {
                settings.GarrotiaDatabasePath = GetDefaultGarrotiaDatabasePath();
            }

            File.WriteAllText(_settingsPath, JsonSerializer.Serialize(settings, JsonOptions));
            Console.WriteLine("Created appsettings.json — set GarrotiaDatabasePath if your NODE database is elsewhere.");
        }

        return settings;
    }

    private static string GetDefaultGarrotiaDatabasePath()
    {
        // Only Windows and macOS have a default location, so other platforms get no database path.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
            !RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return string.Empty;
        }

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        return Path.Combine(appData, "Tallavik", "NODE", "Node.db");
    }
}
