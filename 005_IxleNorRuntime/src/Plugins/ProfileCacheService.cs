/*
 * Keeps Profile objects in memory, keyed by profile Id, track index and plugin index, so that one
 * profile used on several tracks or plugin slots gets a separate entry for each. Every entry has
 * size 1 against a limit of 128 and expires 60 minutes after it was set.
 */
using Microsoft.Extensions.Caching.Memory;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Plugins;

public class ProfileCacheService
{
    private readonly MemoryCache _cache;
    private readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(60);
    private readonly int _cacheSizeLimit = 128;

    public ProfileCacheService()
    {
        _cache = new MemoryCache(new MemoryCacheOptions
        {
            SizeLimit = _cacheSizeLimit
        });
    }

    public Profile? GetProfileFromCache(int id, int trackId, int pluginIndex)
    {
        // Built in the same way as the key SetProfileInCache derives from a profile's own fields.
        // For example, id 7, track 2 and plugin index 0 give "7_2_0".
        string cacheKey = $"{id}_{trackId}_{pluginIndex}";

        return _cache.TryGetValue(cacheKey.AsSpan(), out Profile? profile) ? profile : null;
    }

    public void SetProfileInCache(Profile profile)
    {
        // Null profiles are ignored instead of being stored.
        if (profile is null)
            return;

        // The key is taken from the profile's own TrackIndex and PluginIndex, so a profile can be
        // found again only under the track and slot it carries.
        string cacheKey = $"{profile.Id}_{profile.TrackIndex}_{profile.PluginIndex}";

        // Size 1 is needed because the cache has a SizeLimit, and Set replaces any entry under the
        // same key, restarting its lifetime.
        _cache.Set(cacheKey, profile, new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = _cacheDuration,
            Size = 1
        });
    }

    public void InvalidateProfileInCache(int id, int trackId, int pluginIndex)
    {
        string cacheKey = $"{id}_{trackId}_{pluginIndex}";
        _cache.Remove(cacheKey);
    }

    public void InvalidateAll()
    {
        // Compact with 100% removes all entries without disposing the cache
        _cache.Compact(1.0);
    }
}
