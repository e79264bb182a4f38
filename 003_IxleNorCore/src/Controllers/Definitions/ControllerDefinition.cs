namespace IxleNor.Core.Controllers.Definitions;

/// <summary>
/// The control surface fragment for one controller model: the device's layout plus how
/// its controls speak MIDI, and the SysEx that puts the device into MIDI mode when IxleNor
/// connects.
/// <para>
/// The surface and the model are one thing. The layout says <i>what</i> sits where; the
/// MIDI says <i>how</i> each one speaks.
/// </para>
/// </summary>
/// <param name="Id">A stable key for this model — what the surface runtime records.</param>
/// <param name="Name">What the device calls itself, for display.</param>
/// <param name="Manufacturer">The manufacturer the rig names it by.</param>
/// <param name="PortNameContains">Substrings that identify the MIDI port the device appears on.</param>
/// <param name="InputPortContains">Port-name fragments for its input, in preference order. Empty means the one MIDI port it has will do.</param>
/// <param name="Rows">Grid height.</param>
/// <param name="Columns">Grid width.</param>
/// <param name="Controls">Each control over the grid.</param>
/// <param name="OnConnect">SysEx that switches the device into MIDI mode, sent when IxleNor connects.</param>
/// <param name="OnDisconnect">And back to its own, sent when it lets go.</param>
public sealed record ControllerDefinition(
    string Id,
    string Name,
    string Manufacturer,
    IReadOnlyList<string> PortNameContains,
    IReadOnlyList<string> InputPortContains,
    int Rows,
    int Columns,
    IReadOnlyList<ControlDefinition> Controls,
    IReadOnlyList<byte[]> OnConnect,
    IReadOnlyList<byte[]> OnDisconnect)
{
    /// <summary>Whether a MIDI port carries this device.</summary>
    public bool Matches(string portName) =>
        PortNameContains.Any(fragment => portName.Contains(fragment, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Which of a set of port names this device receives on. Ports are matched by
    /// name fragment, not by exact name.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The membership test stays the gate: some fragment must match the name (any one
    /// of <see cref="PortNameContains"/>, case-insensitively), else this returns null.
    /// That is what stops a port naming a <i>different</i> device from ever being
    /// chosen. Given membership, each fragment of <see cref="InputPortContains"/> is
    /// tried in order — first match wins — so a fragment set can state a genuine
    /// preference rather than an accident of enumeration order. With no fragments,
    /// the first matching input in the order given is returned.
    /// </para>
    /// </remarks>
    /// <returns>The matched port name, or null when the device is absent.</returns>
    public string? InputPortAmong(IEnumerable<string> portNames)
    {
        // Membership comes first, so a preferred fragment can never pick a port that names a
        // different device.
        var own = portNames.Where(Matches).ToList();
        // No preference stated: the first owned port in the order given wins, or null when none
        // match.
        if (InputPortContains.Count == 0) return own.FirstOrDefault();
        // Preference order beats enumeration order. With fragments ["In", "DAW"] and owned ports
        // ["Dev DAW", "Dev In"], "Dev In" is returned. A fragment with no match is skipped, and
        // null means no fragment matched any owned port.
        return InputPortContains.Select(fragment => own.FirstOrDefault(port =>
            port.Contains(fragment, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(port => port is not null);
    }
}
