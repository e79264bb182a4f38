namespace IxleNor.Core.FeatureGates;

/// <summary>Gate to channel mapping, side effect free so every host agrees on it.</summary>
public static class FeatureGateRules {
    /// <summary>
    /// Whether a whole-app feature is enabled on a host's build channel.
    /// <paramref name="previewEnabled"/> is that host's local Preview opt-in, relevant for the
    /// Production build only: a Production build that opted in behaves as the Preview ring.
    /// </summary>
    public static bool IsEnabledOn(FeatureGate gate, ReleaseChannel channel, bool previewEnabled = false) =>
        IsEnabledOnRing(gate, RingOf(channel, previewEnabled));

    /// <summary>
    /// The ring a host's build channel behaves as when deciding gates. Staging behaves as Production;
    /// a Production build that opted in to Previews follows the Preview ring.
    /// </summary>
    private static ReleaseChannel RingOf(ReleaseChannel channel, bool previewEnabled) {
        // Staging is decided as Production so it mirrors what Production users see.
        ReleaseChannel ring = channel == ReleaseChannel.Staging ? ReleaseChannel.Production : channel;
        // The opt-in lifts only the Production ring; Preview and Debug builds ignore it.
        return previewEnabled && ring == ReleaseChannel.Production ? ReleaseChannel.Preview : ring;
    }

    private static bool IsEnabledOnRing(FeatureGate gate, ReleaseChannel channel) {
        // An unknown gate throws instead of defaulting, so every new gate must be given a rule
        // here.
        return gate switch {
            FeatureGate.UpgradePage => RolledOutFrom(channel, ReleaseChannel.Production),

            FeatureGate.InvitePage => RolledOutFrom(channel, ReleaseChannel.Production),

            FeatureGate.PluginScreenshot => RolledOutFrom(channel, ReleaseChannel.Debug),

            _ => throw new ArgumentOutOfRangeException(
                nameof(gate), gate, "Unknown feature gate; add it to FeatureGateRules.IsEnabledOn"),
        };
    }

    /// <summary>
    /// Relies on the declared order of ReleaseChannel: a gate is on for minRing and every channel
    /// declared after it. For example, PluginScreenshot is rolled out only from Debug onward.
    /// </summary>
    private static bool RolledOutFrom(ReleaseChannel channel, ReleaseChannel minRing) => channel >= minRing;

    private static bool HiddenFrom(ReleaseChannel channel, ReleaseChannel audience) => channel != audience;
}
