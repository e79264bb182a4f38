namespace IxleNor.Core.Plugins;

/// <summary>
/// Raised on the main thread whenever the on-disk plugin library may have changed
/// outside the application - today a removable drive coming and going. Scanning
/// stays user triggered, so the user interface uses this to offer a rescan rather
/// than starting one.
/// </summary>
public sealed class LibraryChanges
{
    /// <summary>
    /// Raised once after a drive has settled - its last removable volume has
    /// appeared or gone and the offering of a rescan has been asked for. Survives
    /// as the whole answer for subscribers that only need to offer a rescan.
    ///
    /// That is not what a notice needs to say "a rescan may see it - rescan": the
    /// notice may not name a drive the scan will not look on, and while a volume
    /// is still mounting it does not look on it. RaiseAdded is the signal that
    /// turns that into a sentence worth showing.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// Raised on the main thread with the Plugin a scan found - the same moment
    /// Changed sets out to be raised. Profile generation sits under that scan's
    /// finally, so it is what turns a plugin's presence into that plugin's
    /// background image; the notice can tell this apart, so a removable-drive
    /// scan neither offers a rescan nor promises one will not happen.
    /// </summary>
    public event Action<Plugin>? PluginAdded;

    /// <summary>
    /// With no subscribers this does nothing. Handlers run synchronously on the caller's thread, so
    /// the main-thread promise holds only if callers raise it there.
    /// </summary>
    public void Raise() => Changed?.Invoke();

    /// <summary>Raised by a scan once for each plugin it has brought in.</summary>
    public void RaiseAdded(Plugin plugin) => PluginAdded?.Invoke(plugin);
}
