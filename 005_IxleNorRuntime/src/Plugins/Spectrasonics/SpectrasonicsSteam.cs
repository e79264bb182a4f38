using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxleNor.Runtime.Plugins.Spectrasonics;

// Spectrasonics keeps product data in its STEAM folder under a shared container,
// so it has to be found on disk separately.
public static class SpectrasonicsSteam
{
    // Every place the data may live — Windows uses ProgramData, macOS several —
    // so a single folder test would miss valid installs.
    private static string[] Containers
    {
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return [Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)];
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // ApplicationData is ~/.config on macOS, so the user's Library folder is built
                // from the home folder.
                return
                [
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support"),
                    "/Users/Shared",
                    "/Library/Application Support",
                ];
            }

            // Other platforms have no containers, so ProductFolders is empty and ProductFolder
            // returns null.
            return [];
        }
    }

    // Prefers a container that actually holds the product, so a stray empty folder
    // elsewhere does not hide a real install.
    public static string? ProductFolder(string product)
    {
        var folders = ProductFolders(product);

        // If only /Users/Shared/Spectrasonics/STEAM/Keyscape exists, that is returned; if none
        // exists, the first candidate is returned.
        return folders.FirstOrDefault(Directory.Exists) ?? folders.FirstOrDefault();
    }

    public static IReadOnlyList<string> ProductFolders(string product)
    {
        // Lists candidate paths in container order without checking whether they exist.
        return Containers
            .Select(container => ProductPath(container, product))
            .ToList();
    }

    private static string ProductPath(string container, string product)
    {
        return Path.Combine(container, "Spectrasonics", "STEAM", product);
    }
}
