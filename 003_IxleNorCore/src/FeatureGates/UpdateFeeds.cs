namespace IxleNor.Core.FeatureGates;

/// <summary>
/// The set of release feeds a host's background update loop reads, as a function of its build channel
/// and its local Preview opt-in/out. Kept pure so each host's sync policy is testable without the
/// network.
/// </summary>
/// <remarks>
/// Only a Production build reads feeds here: the production feed always, and the production-preview
/// feed as well while its previews are opted in.
/// </remarks>
public static class UpdateFeeds {
    /// <summary>The stable feed token.</summary>
    public const string ProductionTarget = "production";

    /// <summary>The preview feed token a Production host also tracks while its previews are opted in.</summary>
    public const string PreviewTarget = "production-preview";

    /// <param name="runtime">The host runtime's manifest segment.</param>
    public static IReadOnlyList<string> For(string runtime, ReleaseChannel channel, bool previewEnabled) =>
        channel != ReleaseChannel.Production ? [] : previewEnabled
            ? [$"{runtime}-production", $"{runtime}-production-preview"]
            : [$"{runtime}-production"];

    /// <summary>
    /// Whether an installed build's channel is one of the two Production designations: one ending in
    /// <c>-production</c> or in <c>-production-preview</c>.
    /// </summary>
    public static bool IsProductionApp(string? installedChannel) =>
        installedChannel is not null && (installedChannel.EndsWith("-production", StringComparison.Ordinal)
            || installedChannel.EndsWith($"-{PreviewTarget}", StringComparison.Ordinal));

    /// <summary>
    /// Whether a feed entry is a prerelease the given build must no longer be offered: a Production
    /// build on a prerelease entry whose previews are opted out.
    /// </summary>
    public static bool IsWithdrawnPreview(string? installedChannel, bool packageIsPrerelease, bool previewEnabled) =>
        IsProductionApp(installedChannel) && packageIsPrerelease && !previewEnabled;
}
