namespace IxleNor.Core.FeatureGates;

/// <summary>
/// Per-user storage of a channel's manual Preview opt-in. Shared by the front ends so neither
/// re-types a file name the other would then have to match.
/// </summary>
public static class PreviewOptInFile {
    /// <summary>The opt-in file name for one channel.</summary>
    public static string NameFor(ReleaseChannel channel) => "preview-opted-in-" + channel.ToString().ToLowerInvariant();
}
