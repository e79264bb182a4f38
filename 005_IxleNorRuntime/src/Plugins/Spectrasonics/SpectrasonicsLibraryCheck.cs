using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Plugins.Spectrasonics;

// Keyscape, Omnisphere and Trilian all load their sound libraries lazily at
// runtime, so the binary is not enough — an incomplete library setup leaves the
// plugin loaded but without its library.
public sealed class SpectrasonicsLibraryCheck : IPluginContentCheck
{
    private readonly string _product;

    /// <summary>
    /// Products checked by default, each matched by its name with the "Spectrasonics" vendor.
    /// </summary>
    public static IReadOnlyList<IPluginContentCheck> All { get; } =
    [
        new SpectrasonicsLibraryCheck("Omnisphere"),
        new SpectrasonicsLibraryCheck("Keyscape"),
        new SpectrasonicsLibraryCheck("Trilian"),
    ];

    public SpectrasonicsLibraryCheck(string product)
    {
        _product = product;
    }

    public PluginMatch Match => new(_product, "Spectrasonics");

    public bool IsContentInstalled()
    {
        var folders = SpectrasonicsSteam.ProductFolders(_product);

        // No known container on this platform, so there is nothing to check.
        if (folders.Count == 0)
        {
            return true;
        }

        // One container with a populated library is enough; a Factory folder that exists but has
        // no subfolders counts as missing.
        return folders.Any(HasFactoryLibrary);
    }

    private static bool HasFactoryLibrary(string productFolder)
    {
        // For example, <container>/Spectrasonics/STEAM/Omnisphere/Soundsources/Factory.
        var factory = Path.Combine(productFolder, "Soundsources", "Factory");

        return Directory.Exists(factory)
            && Directory.EnumerateDirectories(factory).Any();
    }
}
