using System.Runtime.InteropServices;

namespace IxleNor.Core.Platform;

/// <summary>
/// Cross-platform application environment management
/// </summary>
public static class AppEnvironment
{
    /// <summary>
    /// Set this before any path is asked for; otherwise both names fall back to "Tallavik".
    /// </summary>
    public static void Configure(string orgName, string appName)
    {
        _orgName = orgName;
        _appName = appName;
    }

    /// <summary>
    /// Gets the appropriate working directory based on the current platform
    /// </summary>
    public static string GetWorkingDirectory()
    {
        string baseDirectory;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Windows: %LOCALAPPDATA%
            baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS: the user's application data folder
            baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        else
        {
            // Fallback to a data folder beside the application
            baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        }

        // Example on Windows with the defaults: %LOCALAPPDATA%\Tallavik\Tallavik.
        return Path.Combine(baseDirectory, _orgName, _appName);
    }

    /// <summary>
    /// Ensures the working directory exists, creating it if necessary
    /// </summary>
    public static void EnsureWorkingDirectoryExists()
    {
        var workingDirectory = GetWorkingDirectory();

        if (!Directory.Exists(workingDirectory))
        {
            Directory.CreateDirectory(workingDirectory);
        }
    }

    /// <summary>
    /// Gets the scanner directory within the working directory
    /// </summary>
    public static string GetScannerDirectory()
    {
        var scannerDir = Path.Combine(GetWorkingDirectory(), "scanner");
        // CreateDirectory also creates the working directory when it is missing, and does nothing
        // if the folder already exists.
        Directory.CreateDirectory(scannerDir);
        return scannerDir;
    }

    /// <summary>
    /// Gets the application program directory
    /// </summary>
    public static string GetProgramDirectory()
    {
        // Returns an empty string when there is no entry assembly, or when its location has no
        // directory.
        return Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location) ?? "";
    }

    /// <summary>
    /// The installed build's full assembly version
    /// </summary>
    public static string GetAppVersion()
    {
        return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0";
    }

    /// <summary>
    /// Gets default VST3 plugin directories for the current platform
    /// </summary>
    public static List<string> GetDefaultVst3PluginsDirectories()
    {
        // The capacity of 5 is only a sizing hint; at most three paths are added.
        var directories = new List<string>(5);

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Windows: the common VST3 path
            directories.Add(@"C:\Program Files\Common Files\VST3");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS: VST3 plugin directories
            directories.Add("/Library/Audio/Plug-Ins/VST3");
            directories.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library", "Audio", "Plug-Ins", "VST3"));
        }
        else
        {
            // Linux: VST3 plugin directories
            var homeDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            directories.Add("/usr/lib/vst3");
            directories.Add("/usr/local/lib/vst3");
            directories.Add(Path.Combine(homeDir, ".vst3"));
        }

        return directories;
    }

    /// <summary>
    /// Gets default Audio Unit plugin directories for the current platform,
    /// or null on Windows.
    /// </summary>
    public static List<string>? GetDefaultAuPluginsDirectories()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return null;

        // Linux also gets the macOS Audio Unit folders, not null.
        return
        [
            "/System/Library/Components",
            "/Library/Audio/Plug-Ins/Components",
        ];
    }

    /// <summary>
    /// Gets the SQLite connection string for the specified database
    /// </summary>
    public static string GetSqliteConnectionString(string databaseName)
    {
        // If absolute path, use as-is; otherwise combine with working directory
        var dbPath = Path.IsPathRooted(databaseName)
            ? databaseName
            : Path.Combine(GetWorkingDirectory(), databaseName);

        // The path is put in as-is, so a path containing ';' would break up the connection string.
        return $"Data Source={dbPath}";
    }

    private static string _orgName = "Tallavik";
    private static string _appName = "Tallavik";
}
