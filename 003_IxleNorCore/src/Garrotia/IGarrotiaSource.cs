namespace IxleNor.Core.Garrotia;

// Where to obtain the Garrotia's stock default profiles.
public interface IGarrotiaSource
{
	// Returns the Garrotia default profile for the plugin, identified by its VST3 string identifier
	// (the value `Plugin.Identifier` holds). Null if the plugin has no Garrotia default.
	Task<GarrotiaPluginProfile?> GetDefaultProfileAsync(string pluginIdentifier);
}
