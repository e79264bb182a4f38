/*
 * Each method here returns Task.CompletedTask at once and reads none of its arguments. Callers
 * that await a send therefore continue synchronously, with no device traffic, no change to LED or
 * selector state and no exception.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxleNor.Core.Daw;
using IxleNor.Core.Devices;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Devices;

/// <summary>
/// No-op implementation of IDeviceCommunicationService.
/// Used as a safe fallback when the device is not connected,
/// allowing the UI to run without null reference errors.
/// </summary>
public class NullDeviceCommunicationService : IDeviceCommunicationService
{
	/// <summary>
	/// Nothing is inspected, so null mappings, plugins or profiles are accepted here even where a
	/// real device implementation would need them.
	/// </summary>
	public Task SendParameterUpdateAsync(IParameterMapping parameterMapping,
		Plugin plugin, Profile profile, LedStates ledStates, InfoSelectorStates infoSelectorStates) => Task.CompletedTask;

	public Task SendParameterUpdatesAsync(List<IParameterMapping> parameterMappings,
		Plugin plugin, Profile profile, LedStates ledStates, InfoSelectorStates infoSelectorStates) => Task.CompletedTask;

	/// <summary>
	/// forceRefresh and dawType have no effect; a page send does nothing whatever they hold.
	/// </summary>
	public Task SendPageAsync(Plugin plugin, Profile profile, LedStates ledStates,
		InfoSelectorStates infoSelectorStates, DawType dawType, bool forceRefresh = false) => Task.CompletedTask;

	public Task SendClearPageWithTextAsync(string text, LedStates ledStates,
		InfoSelectorStates infoSelectorStates, DawType dawType, uint backgroundImageId = 0) => Task.CompletedTask;

	public Task SendTextPageAsync(string text, LedStates ledStates) => Task.CompletedTask;

	public Task SendBackgroundImageRequestAsync(int imageId) => Task.CompletedTask;

	public Task SendBackgroundImageAsync(PluginBackgroundImage image) => Task.CompletedTask;
}
