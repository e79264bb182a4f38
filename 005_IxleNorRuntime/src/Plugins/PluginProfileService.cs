/*
 * Resolves which plugin and which profile to present for a device the DAW reports, and keeps the
 * result as the current plugin, profile and background image. SetCurrentPlugin drives the flow. It
 * first corrects the device's name, version and vendor from the database. It then looks in the
 * plugin cache, then in the database (exact match, then fuzzy match), reloads the parameters and
 * picks the default profile from the profile cache or the database. When no stored plugin or
 * default profile exists, it finds or creates a plugin and builds a placeholder profile. It also
 * saves edited profiles together with their parameters, and ResetState clears both the current
 * state and both caches.
 */
using System.Linq;
using IxleNor.Core.Daw;
using IxleNor.Core.Devices;
using IxleNor.Core.Logging;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;
using IxleNor.PluginScanner;
using IxleNor.Core.Data;

namespace IxleNor.Runtime.Plugins;

public class PluginProfileService : IPluginProfileService
{
    private readonly ILoggerService _loggerService;
    private readonly IPluginRepository _pluginRepository;
    private readonly IProfileRepository _profileRepository;
    private readonly PluginCacheService _pluginCacheService;
    private readonly ProfileCacheService _profileCacheService;
    private readonly PluginScannerService _pluginScannerService;
    private readonly IDawService _dawService;

    /// <summary>
    /// Tag attached to every log line this service writes.
    /// </summary>
    private readonly string _loggerPrefix;
    /// <summary>
    /// Current state is replaced only when SetCurrentPlugin finds something, and is cleared only by
    /// ResetState.
    /// </summary>
    private Plugin? _currentPlugin;
    private Profile? _currentPluginProfile;
    private PluginBackgroundImage? _currentBackgroundImage;

    public PluginProfileService(
        ILoggerService loggerService,
        IPluginRepository pluginRepository,
        IProfileRepository profileRepository,
        PluginCacheService pluginCacheService,
        ProfileCacheService profileCacheService,
        PluginScannerService pluginScannerService,
        IDawService dawService
    )
    {
        _loggerService = loggerService;
        _pluginRepository = pluginRepository;
        _profileRepository = profileRepository;
        _pluginCacheService = pluginCacheService;
        _profileCacheService = profileCacheService;
        _pluginScannerService = pluginScannerService;
        _dawService = dawService;

        _loggerPrefix = "PROFILE";
    }

    public Profile? GetCurrentProfile() => _currentPluginProfile;
    public Plugin? GetCurrentPlugin() => _currentPlugin;
    public PluginBackgroundImage? GetCurrentBackgroundImage() => _currentBackgroundImage;

    /// <summary>
    /// Returns false when nothing matched, and in that case leaves the current state untouched. It
    /// also returns false when a match came from the database or is a placeholder, so true means
    /// that both the plugin and the profile came from the caches.
    /// </summary>
    public async Task<bool> SetCurrentPlugin(DeviceInfo deviceInfo)
    {
        // Runs first because it overwrites the device's name, version and vendor, and every lookup
        // below reads those values.
        await EnrichDeviceInfoAsync(deviceInfo);

        var (plugin, profile, found, loadedFromCache) = await ResolvePluginAndProfile(deviceInfo);
        if (!found)
            return false;

        _currentPlugin = plugin;
        _currentPluginProfile = profile;
        // The background image is fetched from the repository on every call, even when the plugin
        // came from the cache.
        _currentBackgroundImage = plugin != null ? await _pluginRepository.GetBackgroundImageAsync(plugin.BackgroundImageId) : null;

        // Caches placeholder plugins too, and restarts the expiry of a plugin that was already
        // cached.
        if (plugin != null)
            _pluginCacheService.SetPluginInCache(plugin, deviceInfo);

        return loadedFromCache;
    }

    /// <summary>
    /// A found result without a plugin means either a non-Unknown format with no stored match, or a
    /// plugin with no default profile. In both cases a plugin is looked up by exact device match
    /// without includes, created if that fails, and given a placeholder profile.
    /// </summary>
    private async Task<(Plugin? Plugin, Profile? Profile, bool Found, bool LoadedFromCache)> ResolvePluginAndProfile(DeviceInfo deviceInfo)
    {
        var (plugin, profile, found, loadedFromCache) = await GetPluginWithProfile(deviceInfo);
        if (!found)
            return (null, null, false, false);

        if (plugin == null)
        {
            plugin = await _pluginRepository.FindByDeviceInfoAsync(deviceInfo)
                  ?? await CreateDefaultPlugin(deviceInfo);

            // Precedence: DAW-native formats come first, then plugins whose scan failed, and
            // everything else gets the not-scanned placeholder. For example, a stored non-native
            // plugin with ScanningFailed false and no default profile ends up with "Not-Scanned"
            // and a rescan request.
            profile = IsPluginDawNative(plugin)
                ? await CreateNativePluginProfile(plugin, deviceInfo)
                : plugin.ScanningFailed
                    ? CreateFailedScanProfile(plugin, deviceInfo)
                    : CreateNotScannedProfile(plugin, deviceInfo);

            return (plugin, profile, true, false);
        }

        // Reached only when GetPluginWithProfile returned a plugin, which it does only together
        // with a profile. Placeholder profiles therefore never get the Cubase bypass mapping.
        EnsureCubaseBypassParameter(plugin, profile!);
        return (plugin, profile, true, loadedFromCache);
    }

    /// <summary>
    /// A plugin that CreateDefaultPlugin left unsaved, for an empty vendor, has no stored record
    /// and starts with no parameters.
    /// </summary>
    private async Task<Profile> CreateNativePluginProfile(Plugin plugin, DeviceInfo deviceInfo)
    {
        // The ?? throw applies only to the repository lookup. A saved plugin that cannot be
        // reloaded with its parameters throws, and because nothing here catches it, the whole
        // SetCurrentPlugin call fails.
        var fullPlugin = plugin.Id == 0 ? null : await _pluginRepository.FindByIdAsync(plugin.Id, PluginIncludes.Parameters)
            ?? throw new Exception("Could not find plugin after creating default");

        plugin.Parameters = fullPlugin?.Parameters ?? [];

        // Has no pages, so the native placeholder shows no mappings.
        var profile = new Profile
        {
            Name = "N-Default",
            Plugin = plugin,
            ProfilePages = new List<ProfilePage>(),
            TrackIndex = deviceInfo.TrackIndex,
            PluginIndex = deviceInfo.PluginIndex
        };

        // Replaces the plugin's profile list with this single placeholder, on the same plugin
        // object that is then cached.
        plugin.Profiles = new List<Profile> { profile };

        return profile;
    }

    private Profile CreateFailedScanProfile(Plugin plugin, DeviceInfo deviceInfo)
    {
        // The failed-scan path is the only one here that overwrites the plugin's colors, and it
        // does so on the plugin object itself.
        plugin.PrimaryColor = 5643739;
        plugin.SecondaryColor = 13744172;
        
        var profile = new Profile()
        {
            Name = "Failed-Scan",
            Plugin = plugin,
            ProfilePages = new List<ProfilePage>()
            {
                new ProfilePage(){
                    PageName = "Plugin scan failed",
                    ParameterMappings = new List<ParameterMapping>()
                }
            },
            TrackIndex = deviceInfo.TrackIndex,
            PluginIndex = deviceInfo.PluginIndex,
        };
        
        plugin.Profiles = new List<Profile>() { profile };
        
        return profile;
    }

    private Profile CreateNotScannedProfile(Plugin plugin, DeviceInfo deviceInfo)
    {
        // Plugins made by CreateDefaultPlugin have an empty Path, so they never trigger a rescan.
        if (!string.IsNullOrEmpty(plugin.Path))
            _pluginScannerService.RescanPluginByPath(plugin.Path);
        
        var profile = new Profile()
        {
            Name = "Not-Scanned",
            Plugin = plugin,
            ProfilePages = new List<ProfilePage>()
            {
                new ProfilePage(){
                    PageName = "Not yet scanned",
                    ParameterMappings = new List<ParameterMapping>()
                }
            },
            TrackIndex = deviceInfo.TrackIndex,
            PluginIndex = deviceInfo.PluginIndex,
        };
        
        plugin.Profiles = new List<Profile>() { profile };
        
        return profile;
    }

    /// <summary>
    /// Tries an exact device match first, then falls back to name plus format. When neither
    /// matches, the device keeps the values the DAW reported, and CreateDefaultPlugin later builds
    /// its plugin from them.
    /// </summary>
    private async Task EnrichDeviceInfoAsync(DeviceInfo deviceInfo)
    {
        var plugin = await _pluginRepository.FindByDeviceInfoAsync(deviceInfo)
                    ?? await _pluginRepository.GetByNameAndFormatAsync(deviceInfo.Name, deviceInfo.Format);

        if (plugin is not null)
        {
            deviceInfo.Name = plugin.Name;
            deviceInfo.Version = plugin.Version;
            deviceInfo.Vendor = plugin.Vendor;
        }
        else
        {
            _loggerService.LogWarning($"Could not enrich device info for: {deviceInfo.Name}, {deviceInfo.Format}", _loggerPrefix);
        }
    }

    /// <summary>
    /// Cubase only. When no page maps a bypass parameter, it appends the plugin's first bypass
    /// parameter to the first page with DeviceIndex -1. The profile may be the cached instance, so
    /// the hasBypass check is what keeps repeated calls from adding it twice.
    /// </summary>
    private void EnsureCubaseBypassParameter(Plugin plugin, Profile profile)
    {
        if (_dawService.DawType != DawType.Cubase)
            return;

        if (profile.ProfilePages == null || profile.ProfilePages.Count == 0)
            return;

        // Assumes every mapping on every page has a Parameter.
        var hasBypass = profile.ProfilePages.SelectMany(p => p.ParameterMappings).Any(pm => pm.Parameter.Bypass);
        if (hasBypass) return;

        var bypassParam = plugin.Parameters?.FirstOrDefault(p => p.Bypass);
        if (bypassParam == null) return;

        profile.ProfilePages.FirstOrDefault()?.ParameterMappings.Add(new ParameterMapping
        {
            Parameter = bypassParam,
            DeviceIndex = -1
        });
    }

    /// <summary>
    /// Returns Found false only for an Unknown format that matched nothing. Every other outcome
    /// reports Found true, with a null plugin whenever a placeholder is needed.
    /// </summary>
    private async Task<(Plugin? Plugin, Profile? Profile, bool Found, bool LoadedFromCache)> GetPluginWithProfile(DeviceInfo deviceInfo)
    {
        var stopWatch = System.Diagnostics.Stopwatch.StartNew();
        var loadedFromCache = false;
        var plugin = _pluginCacheService.GetPluginFromCache(deviceInfo);

        if (plugin != null)
        {
            loadedFromCache = true;
        }
        else
        {
            _loggerService.Log($"Looking for plugin in database: {deviceInfo.Name} - {deviceInfo.Vendor} - {deviceInfo.Version} - format: {deviceInfo.Format}", _loggerPrefix);

            // Both lookups include profiles, because the default profile is chosen from the
            // plugin's own Profiles list below.
            plugin = await _pluginRepository.FindByDeviceInfoAsync(deviceInfo, PluginIncludes.Profiles);
            if (plugin == null)
                plugin = await _pluginRepository.FindByFuzzyMatchAsync(deviceInfo, PluginIncludes.Profiles);

            if (plugin == null)
                return HandlePluginNotFound(deviceInfo);
        }

        // Reloaded on every call, even on a cache hit, so the cached plugin's parameters are
        // overwritten with the current database rows.
        plugin!.Parameters = await _pluginRepository.GetParametersFromPluginAsync(plugin.Id);

        var defaultProfile = plugin.Profiles?.FirstOrDefault(p => p.IsDefault);
        if (defaultProfile == null)
        {
            _loggerService.LogWarning($"Could not find default profile for plugin: {plugin.Name}", _loggerPrefix);
            // The plugin is dropped here, so ResolvePluginAndProfile has to find or create it
            // again before it builds a placeholder.
            return (null, null, true, false);
        }

        // The key combines the default profile's Id with the device's track and plugin index. For
        // example, profile 7 on track 2, slot 0 gives "7_2_0", so the same plugin on two tracks
        // has two separately cached profiles.
        var profile = _profileCacheService.GetProfileFromCache(defaultProfile.Id, deviceInfo.TrackIndex, deviceInfo.PluginIndex);
        if (profile == null)
        {
            // Reset so that true survives only when both the plugin and the profile were cache
            // hits.
            loadedFromCache = false;
            // Fetched by plugin Id rather than by defaultProfile.Id, with every include.
            profile = await _profileRepository.GetDefaultForPluginAsync(plugin.Id, ProfileIncludes.All);
            if (profile == null)
            {
                _loggerService.LogWarning($"Could not find profile for plugin: {plugin.Name}", _loggerPrefix);
                return (null, null, true, false);
            }
        }

        _loggerService.Log($"Found plugin {plugin.Format}: {plugin.Name} - {plugin.Vendor} - {plugin.Version} in {stopWatch.ElapsedMilliseconds}ms", _loggerPrefix);

        return (plugin, profile, true, loadedFromCache);
    }

    /// <summary>
    /// Only an Unknown format counts as not found. The other two arms give the same result, in
    /// which the caller builds a placeholder plugin and profile.
    /// </summary>
    private static (Plugin? Plugin, Profile? Profile, bool Found, bool LoadedFromCache) HandlePluginNotFound(DeviceInfo deviceInfo)
    {
        return deviceInfo.Format switch
        {
            PluginFormat.Unknown => (null, null, false, false),
            PluginFormat.NativeDevice or PluginFormat.ClapNative => (null, null, true, false),
            _ => (null, null, true, false),
        };
    }

    /// <summary>
    /// Never returns null. With an empty vendor, the plugin is returned unsaved and its version is
    /// not normalized; otherwise it is normalized and upserted before being returned.
    /// </summary>
    private async Task<Plugin?> CreateDefaultPlugin(DeviceInfo deviceInfo)
    {
        var plugin = new Plugin
        {
            Name = deviceInfo.Name,
            Vendor = deviceInfo.Vendor,
            Version = deviceInfo.Version,
            Category = string.Empty,
            Format = deviceInfo.Format,
            Identifier = string.Empty,
            Path = string.Empty
        };

        plugin.UpdateVendorPrefixedName();

        if (string.IsNullOrEmpty(deviceInfo.Vendor))
            return plugin;

        plugin.Version = PluginVersionsHelper.NormalizeVersion(plugin.Version);
        await _pluginRepository.UpsertAsync(plugin);
        _loggerService.Log($"Created default plugin: {plugin.Name} - {plugin.Vendor} - {plugin.Version}", _loggerPrefix);

        return plugin;
    }

    public void SetProfileInCache(Profile profile) => _profileCacheService.SetProfileInCache(profile);

    public Task<PluginBackgroundImage?> GetBackgroundImageAsync(uint id) => _pluginRepository.GetBackgroundImageAsync(id);

    public bool IsPluginDawNative(Plugin plugin) => plugin.Format.IsDawNative();

    /// <summary>
    /// Always false, whatever the plugin.
    /// </summary>
    public bool PluginHasEnforcedStructure(Plugin plugin) => false;

    /// <summary>
    /// Collects every mapped parameter in page order and, when asked, first copies each mapping's
    /// Steps onto its parameter; the int cast drops any fraction. The plugin's parameter list is
    /// replaced and saved only when at least one parameter is mapped. The profile is saved in every
    /// case.
    /// </summary>
    public async Task SaveProfileAndParametersInDatabase(Plugin plugin, Profile profile, bool updateParameterValuesFromParameterMapping)
    {
        try
        {
            var profileParameters = new List<Parameter>();
            foreach (var profilePage in profile.ProfilePages)
            {
                foreach (var paramMapping in profilePage.ParameterMappings)
                {
                    var param = paramMapping.Parameter;
                    if (updateParameterValuesFromParameterMapping)
                        param.Steps = (int)paramMapping.Steps;

                    profileParameters.Add(param);
                }
            }

            if (profileParameters.Count > 0)
            {
                foreach (var parameter in profileParameters)
                {
                    // For Xfer plugins, the parameter named "Device On" is forced to act as a
                    // discrete bypass.
                    if (plugin.Format == PluginFormat.Xfer && parameter.Name == "Device On")
                    {
                        parameter.Bypass = true;
                        parameter.Discrete = true;
                    }

                    // Under Ableton Live, the UniqueId is the parameter's index as text (index 12
                    // gives "12"); under any other DAW it is "N/A".
                    parameter.UniqueId = _dawService.DawType == DawType.AbletonLive ? parameter.Index.ToString() : "N/A";
                }

                plugin.Parameters = profileParameters;
                await _pluginRepository.UpsertAsync(plugin);
            }

            // Any profile saved this way becomes the user's default profile named "Default".
            profile.Name = "Default";
            profile.IsDefault = true;
            profile.ProfileType = ProfileType.User;
            await _profileRepository.UpsertAsync(profile);
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so callers are not told about the failure. If
            // the plugin upsert succeeded before the failure, it stays saved.
            _loggerService.LogError($"Error saving profile and parameters in database: {ex.Message}", _loggerPrefix);
        }
    }

    /// <summary>
    /// Clears the current selection and empties both caches, so the next SetCurrentPlugin reads
    /// everything from the database again.
    /// </summary>
    public void ResetState()
    {
        _currentPlugin = null;
        _currentPluginProfile = null;
        _currentBackgroundImage = null;
        _pluginCacheService.InvalidateAll();
        _profileCacheService.InvalidateAll();
    }
}
