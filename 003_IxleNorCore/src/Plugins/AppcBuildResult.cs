namespace IxleNor.Core.Plugins;

/// <summary>
/// The .appc a builder produced, together with how many parameters it had to
/// drop to fit into it. This is the single authority for that count, which is
/// then carried by the ConfigurationFile - the UI reads it from there and never
/// counts EXCESS or recomputes where the list is cut; doing either of those
/// counted the list in one order and cut it in another.
/// </summary>
public readonly record struct AppcBuildResult(
    AbletonPluginConfiguration Configuration,
    int DroppedForSpace)
{
    /// <summary>The number of parameters the configuration actually carries.</summary>
    public int ParameterCount =>
        Configuration.Groups.Count > 0 ? Configuration.Groups[0].Parameters.Count : 0;
}
