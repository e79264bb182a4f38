/*
 * Outbound side of the controller link, where each method pushes parameter values, whole pages,
 * text screens or background images to the device. Parameter and page sends take the current
 * plugin, profile, LED and info-selector states, so each send carries the context the display
 * needs.
 */
using IxleNor.Core.Daw;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Devices;

public interface IDeviceCommunicationService
{
	Task SendParameterUpdateAsync(IParameterMapping parameterMapping, Plugins.Plugin plugin, Profile profile, LedStates ledStates, InfoSelectorStates infoSelectorStates);
	/// <summary>
	/// Batch form of SendParameterUpdateAsync, sharing one plugin, profile and state set across the
	/// list.
	/// </summary>
	Task SendParameterUpdatesAsync(List<IParameterMapping> parameterMappings, Plugins.Plugin plugin, Profile profile, LedStates ledStates, InfoSelectorStates infoSelectorStates);
	Task SendPageAsync(Plugins.Plugin plugin, Profile profile, LedStates ledStates, InfoSelectorStates infoSelectorStates, DawType dawType, bool forceRefresh);
	Task SendClearPageWithTextAsync(string text, LedStates ledStates, InfoSelectorStates infoSelectorStates, DawType dawType, uint backgroundImageId = 0);
	Task SendTextPageAsync(string text, LedStates ledStates);
	Task SendBackgroundImageRequestAsync(int imageId);
	Task SendBackgroundImageAsync(Plugins.PluginBackgroundImage image);
}
