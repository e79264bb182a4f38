using System.Runtime.InteropServices;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// Where Live's User Library is, and where in it Live keeps a plug-in's <c>.appc</c>
/// configuration: <c>Defaults/Plug-In Configurations/{VST3|AU}/{vendor}/{name}.appc</c>.
/// A null library path means Live's default location, which exists only on Windows and macOS.
/// </summary>
public static class AbletonUserLibrary
{
    public static bool IsAvailable(string? userLibraryPath) =>
        Resolve(userLibraryPath) is { } library && Directory.Exists(library);

    public static string? AppcPath(string? userLibraryPath, string vendor, string name, bool isVst3) =>
        IsAvailable(userLibraryPath)
            ? Path.Combine(Resolve(userLibraryPath)!, "Defaults", "Plug-In Configurations", isVst3 ? "VST3" : "AU",
                FileName(vendor), FileName(name) + ".appc")
            : null;

    private static string? Resolve(string? userLibraryPath)
    {
        if (userLibraryPath is not null)
            return userLibraryPath;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Ableton", "User Library");
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music", "Ableton", "User Library");
        return null;
    }

    private static string FileName(string name) =>
        string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
}
