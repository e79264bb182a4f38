/*
 * Data access for plugins. It looks plugins up by id, name, format, identifier, device info or
 * fuzzy match, and it also reads parameters, searches, upserts, removes, updates parameters and
 * sets a category. PluginIncludes flags choose which related data a find loads, and images are
 * fetched separately through GetBackgroundImageAsync.
 */
using IxleNor.Core.Devices;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Plugins;

/// <summary>
/// Flags, so members can be OR-ed; All is Parameters | Profiles, value 3, and leaves out images.
/// </summary>
[Flags]
public enum PluginIncludes
{
    None = 0,
    Parameters = 1 << 0,
    Profiles = 1 << 1,
    // Exclude images on purpose
    All = Parameters | Profiles
}

public interface IPluginRepository
{
    Task<IReadOnlyList<Plugin>> GetAllAsync();
    Task<Plugin> GetByIdAsync(int id);
    Task<Plugin> GetByNameAndFormatAsync(string name, PluginFormat format);
    Task<Plugin> GetByNameAsync(string name);
    Task<IReadOnlyList<Parameter>> GetParametersAsync(int pluginId);
    Task<IReadOnlyList<Plugin>> SearchByNameAsync(string query);

    Task<bool> ExistsAsync(int id);

    Task<bool> ExistsByIdentifierAsync(string identifier);

    Task<Plugin> FindByIdentifierAsync(string identifier);

    /// <summary>
    /// The includes argument defaults to None, which requests no related data.
    /// </summary>
    Task<Plugin> FindByIdAsync(int id, PluginIncludes includes = PluginIncludes.None);

    Task<Plugin> FindByDeviceInfoAsync(DeviceInfo deviceInfo, PluginIncludes includes = PluginIncludes.None);

    /// <summary>
    /// Fuzzy lookup is the only finder that declares a nullable result, so callers must handle no
    /// match.
    /// </summary>
    Task<Plugin?> FindByFuzzyMatchAsync(DeviceInfo deviceInfo, PluginIncludes includes = PluginIncludes.None);

    /// <summary>
    /// Gets a plugin's background image using a targeted query (optimized for large tables)
    /// </summary>
    Task<PluginBackgroundImage?> GetBackgroundImageAsync(uint id);

    Task<ICollection<Parameter>> GetParametersFromPluginAsync(int pluginId);

    Task UpsertAsync(Plugin plugin);

    Task SetTallavikCategoryAsync(string name, string vendor, string tallavikCategory);

    Task RemoveAsync(int id);

    Task UpdateParametersAsync(ICollection<Parameter> parameters);
}
