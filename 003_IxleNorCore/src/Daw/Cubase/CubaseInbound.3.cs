namespace IxleNor.Core.Daw.Cubase;

/// <summary>
/// Signals that a parameter send pass is complete.
/// </summary>
public sealed record CubaseSendParametersDone : CubaseInbound;

/// <summary>
/// Cubase's selection is empty: no track and no plugin is focused.
/// </summary>
public sealed record CubaseNoDeviceSelected : CubaseInbound;

/// <summary>
/// Reports a new bypass state.
/// </summary>
/// <param name="Bypassed">New bypass state.</param>
public sealed record CubaseBypass(bool Bypassed) : CubaseInbound;

/// <summary>
/// Describes the focused Cubase target.
/// </summary>
/// <param name="Target">Whether focus is a track or a plugin.</param>
/// <param name="Name">Display name of the focused target.</param>
/// <param name="Version">Reported version.</param>
/// <param name="Vendor">Plugin vendor.</param>
/// <param name="Format">Plugin format identifier, e.g. <c>"VST3"</c>.</param>
public sealed record CubaseWatchedDeviceInfo(
    DawTarget Target,
    string Name,
    string Version,
    string Vendor,
    string Format) : CubaseInbound;
