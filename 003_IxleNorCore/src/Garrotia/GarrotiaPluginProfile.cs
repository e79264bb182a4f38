namespace IxleNor.Core.Garrotia;

/// <summary>
/// A mapping set for one plugin.
/// </summary>
public record GarrotiaPluginProfile(
    string PluginIdentifier,
    string ProfileName,
    IReadOnlyList<GarrotiaParameterMapping> Mappings);
