using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Plugins;

// Decides whether a plugin is ready to run: its binary is on disk and every content
// check registered for it reports its content installed. The checks themselves live
// with their platform, in IxleNor.Runtime/Plugins/<Platform>.
public sealed class PluginInstallCheck
{
    private readonly IReadOnlyList<IPluginContentCheck> _contentChecks;

    public PluginInstallCheck(IReadOnlyList<IPluginContentCheck> contentChecks)
    {
        _contentChecks = contentChecks;
    }

    public bool IsInstalled(Plugin plugin)
    {
        if (!BinaryIsPresent(plugin.Path))
        {
            return false;
        }

        // Every matching check must pass, and a plugin that matches no check counts as installed
        // once its binary is present.
        return _contentChecks
            .Where(check => check.Match.Matches(plugin))
            .All(check => check.IsContentInstalled());
    }

    // Only a rooted path can be checked against the disk; a relative one is
    // treated as present.
    private static bool BinaryIsPresent(string path)
    {
        return !Path.IsPathRooted(path) || File.Exists(path) || Directory.Exists(path);
    }
}
