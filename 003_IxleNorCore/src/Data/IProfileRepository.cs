using IxleNor.Core.Profiles;

namespace IxleNor.Core.Data;

/// <summary>
/// local cache of cloud profiles.
/// </summary>
public interface IProfileRepository
{
    /// <summary>
    /// The includes argument sets which related data is loaded with the profile; by default none
    /// is.
    /// </summary>
    Task<Profile?> GetByIdAsync(int profileId, ProfileIncludes includes = ProfileIncludes.None);

    /// the plugin's default profile, or null when none cached.
    Task<Profile?> GetDefaultForPluginAsync(int pluginId, ProfileIncludes includes = ProfileIncludes.None);

    /// <summary>
    /// Lists every cached profile for the plugin, unlike GetDefaultForPluginAsync, which returns
    /// only the default.
    /// </summary>
    Task<IReadOnlyList<Profile>> GetProfilesForPlugin(int pluginId);

    /// <summary>
    /// Inserts the profile or updates the copy already cached under its id.
    /// </summary>
    Task UpsertAsync(Profile profile);

    /// <summary>
    /// Removes the profile from the local cache only.
    /// </summary>
    Task RemoveAsync(int profileId);

    /// <summary>
    /// Sets the default profile for the plugin.
    /// </summary>
    /// <param name="pluginId">the plugin subject to change</param>
    /// <param name="profileId">the profile to become a default for the plugin ones</param>
    Task SetDefaultAsync(int pluginId, int profileId);

    /// <summary>
    /// Claims the default profile for the plugin when the predicate for the competition returns True.
    /// </summary>
    /// <param name="mayClaim">judges the current ratings competition</param>
    /// <returns>True when claimed, False when not.</returns>
    Task<bool> TryClaimDefaultAsync(int pluginId, int profileId, Func<IReadOnlyList<Profile>, bool> mayClaim);
}
