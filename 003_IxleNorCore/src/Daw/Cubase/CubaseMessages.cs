namespace IxleNor.Core.Daw.Cubase;

/// <summary>Parameter metadata (name, display string, step count, read-only flag).</summary>
public sealed record CubaseWatchedParameterInfo(
    DawTarget Target,
    int Index,
    string Name,
    float Value,
    string DisplayValue,
    int Steps,
    bool? ReadOnly) : CubaseInbound;

/// <summary>Value update for a watched parameter.</summary>
public sealed record CubaseWatchedParameterValue(
    DawTarget Target,
    int Index,
    string Name,
    float Value,
    string DisplayValue) : CubaseInbound;

/// <summary>Signals that the enumeration of a watched device has finished.</summary>
public sealed record CubaseWatchedDeviceDone(DawTarget Target) : CubaseInbound;

/// <summary>Signals that the watched device is gone.</summary>
public sealed record CubaseWatchedDeviceGone(DawTarget Target) : CubaseInbound;

/// <summary>The returned driver version string.</summary>
public sealed record CubaseDriverVersion(string Version) : CubaseInbound;
