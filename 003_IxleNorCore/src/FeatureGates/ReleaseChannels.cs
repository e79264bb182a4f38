namespace IxleNor.Core.FeatureGates;

/// <summary>
/// Release channel tokens shared between the host applications and the installer shells.
/// </summary>
public static class ReleaseChannels {
    /// <summary>Parses a <see cref="ReleaseChannel"/> token, falling back to <paramref name="fallback"/> for an unknown one.</summary>
    public static ReleaseChannel Parse(string? value, ReleaseChannel fallback) => value?.Trim().ToLowerInvariant() switch {
        "production" => ReleaseChannel.Production,
        "preview" => ReleaseChannel.Preview,
        "staging" => ReleaseChannel.Staging,
        "debug" => ReleaseChannel.Debug,
        _ => fallback,
    };
}
