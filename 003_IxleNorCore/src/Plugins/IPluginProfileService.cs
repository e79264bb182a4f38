/*
 * Tracks the current plugin, profile and background image once SetCurrentPlugin is given device
 * info. It also caches and stores profiles, loads images by plugin id, classifies plugins as
 * DAW-native or structure-enforced, and resets its state.
 */
using IxleNor.Core.Devices;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Plugins;

public interface IPluginProfileService
{
    Task<bool> SetCurrentPlugin(DeviceInfo deviceInfo);
    Plugin GetCurrentPlugin();
    Profile GetCurrentProfile();
    PluginBackgroundImage GetCurrentBackgroundImage();
    void SetProfileInCache(Profile profile);
    Task SaveProfileAndParametersInDatabase(Plugin plugin, Profile profile, bool updateParameterValuesFromParameterMapping);
    Task<PluginBackgroundImage> GetBackgroundImageAsync(uint pluginId);
    bool IsPluginDawNative(Plugin plugin);
    bool PluginHasEnforcedStructure(Plugin plugin);
    void ResetState();
}
