/*
 * Central contract between hardware and DAW: it takes device event and image-request packages,
 * maps hardware control values to the DAW, sends DAW commands and processes DAW feedback. Plugin
 * and profile data are pushed in through the update methods, and listeners hear of changes through
 * the two events.
 */
using IxleNor.Core.Daw;
using IxleNor.Core.Devices;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Mapping;

public interface IMappingService
{
	Task HandleDeviceEventsAsync(PkgEvents pkgEvents);

	Task HandleBackgroundImageRequestAsync(PkgImageRequest pkgImageRequest);
	
	Task MapHardwareToDawAsync(int hardwareControlId, ushort value);
	Task SendDawCommandAsync(DawCommandType commandType);
	Task ProcessFeedbackAsync(FeedbackMessage feedbackMessage);
	Task UpdateMappingForProfileAsync(Profile profile);
	Profile GetCurrentProfile();

	event EventHandler<(Plugin, Profile)> ProfileDataChanged;
	event EventHandler<IParameterMapping> ParameterMappingChanged;

	Task UpdatePluginData(Plugin plugin, bool backgroundShouldUpdate);
	Task UpdateProfileData(Profile profile);

	void SetLedIntensity(LedIntensity intensity);
}
