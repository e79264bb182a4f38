using IxleNor.Core.Controls;
using IxleNor.Core.Plugins;

namespace IxleNor.Core.Sync;

/// <summary>
/// Decides which plugins this machine contributes to the shared registry and what
/// their parameter maps report, as pure functions.
/// </summary>
public static class CloudPluginUpload
{
    /// <summary>
    /// The control a parameter is rendered with, guessed from its step shape.
    ///
    /// A bypass parameter is the footswitch; a parameter with fewer than
    /// <see cref="SmallestKnobSteps"/> steps is a button; a parameter declaring no
    /// steps or three or more is a knob.
    /// </summary>
    public static ControlType ControlTypeFor(Parameters.Parameter parameter)
    {
        // Checked before the step count, so a bypass parameter is the footswitch whatever steps it
        // declares.
        if (parameter.Bypass)
        {
            return ControlType.Bypass;
        }

        // The 0 arm must stay ahead of the range arm: 0 is below SmallestKnobSteps and would
        // otherwise read as a button. Zero means no declared steps, a continuous knob. So 0 steps
        // gives a knob, 1 or 2 a button, and 3 or more a knob.
        return parameter.Steps switch
        {
            0 => ControlType.Knob,
            < SmallestKnobSteps => ControlType.Button,
            _ => ControlType.Knob,
        };
    }

    /// <summary>
    /// The parameters a contribution carries: automatable only, in declared order.
    /// </summary>
    public static IEnumerable<Parameters.Parameter> UploadableParameters(
        IEnumerable<Parameters.Parameter> parameters)
        => parameters.Where(p => p.Automatable).OrderBy(p => p.Index);

    /// <summary>
    /// Whether a plugin's format is one the cloud knows how to address
    /// (<see cref="PluginFormat.Vst3"/>, <see cref="PluginFormat.Au"/>, and the
    /// three DAW-internal formats).
    /// </summary>
    public static bool IsKnownToCloud(PluginFormat format) => format is
        PluginFormat.Vst3
        or PluginFormat.Au
        or PluginFormat.AbletonInternal
        or PluginFormat.LogicProInternal
        or PluginFormat.CubaseInternal;

    /// <summary>
    /// Whether a version string carries a digit: a versionless registration would
    /// shadow the right entry.
    /// </summary>
    public static bool HasUsableVersion(string version) =>
        !string.IsNullOrWhiteSpace(version) && version.Any(char.IsDigit);

    /// <summary>
    /// Whether a plugin is ready to be contributed.
    ///
    /// A blank name, a blank vendor, or a versionless identity would be fabricated
    /// knowledge — and <c>ScanningFailed</c> means the name came from the
    /// unreadable-bundle fallback, not from any read of the plugin itself.
    /// </summary>
    public static bool IsUploadCandidate(Plugins.Plugin plugin) =>
        !plugin.ScanningFailed
        && plugin.SyncStatus == SyncStatus.NotChecked
        && IsKnownToCloud(plugin.Format)
        && !string.IsNullOrWhiteSpace(plugin.Name)
        && !string.IsNullOrWhiteSpace(plugin.Vendor)
        && HasUsableVersion(plugin.Version);

    /// <summary>
    /// Whether a plugin in this identity state should be contributed — the
    /// contribution sweep's worklist predicate, pure so the sweep's rules are pinned
    /// without a database.
    ///
    /// Only NotInCloud is uploaded: the point of contributing is bringing the
    /// registry up to date. Every other state is skipped.
    /// </summary>
    public static bool ShouldUpload(CloudSyncState state) =>
        state is CloudSyncState.NotInCloud;

    /// <summary>
    /// The category string a contribution reports, stored verbatim; a blank
    /// category is reported as <c>unknown</c>.
    /// </summary>
    public static string CategoryOf(Plugins.Plugin plugin) =>
        string.IsNullOrWhiteSpace(plugin.Category) ? "unknown" : plugin.Category;

    /// <summary>
    /// Formats whose identity the contribution pass trusts.
    /// </summary>
    public static IReadOnlyList<PluginFormat> ContributableFormats { get; } =
    [
        PluginFormat.Vst3,
        PluginFormat.Au,
        PluginFormat.AbletonInternal,
        PluginFormat.LogicProInternal,
        PluginFormat.CubaseInternal,
    ];

    /// <summary>
    /// The floor for a knob: fewer steps read as a button, so a three-way selector
    /// is the knob it behaves as.
    /// </summary>
    private const int SmallestKnobSteps = 3;
}
