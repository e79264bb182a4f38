/*
 * Keeps resolved Plugin objects in memory, keyed by the string that DeviceInfo.ToCacheKey builds,
 * so a device that is already known can skip the database lookup. Every entry counts as size 1
 * against a limit of 128 and expires 60 minutes after it was last set. Lookup, store and removal
 * all build the key the same way, so they stay consistent as long as ToCacheKey returns the same
 * string for the same device.
 */
using Microsoft.Extensions.Caching.Memory;
using IxleNor.Core.Devices;
using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Plugins;

public class PluginCacheService
{
    private readonly MemoryCache _cache;
    private readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(60);
    private readonly int _cacheSizeLimit = 128;

    public PluginCacheService()
    {
        // Because a SizeLimit is set, MemoryCache requires every entry to declare a Size; an entry
        // without one would make Set throw.
        _cache = new MemoryCache(new MemoryCacheOptions
        {
            SizeLimit = _cacheSizeLimit
        });
    }

    public Plugin? GetPluginFromCache(DeviceInfo deviceInfo)
    {
        string cacheKey = deviceInfo.ToCacheKey();

        // A miss, an expired entry or an entry already removed all come back as null, and callers
        // treat that as a cache miss.
        return _cache.TryGetValue(cacheKey.AsSpan(), out Plugin? plugin) ? plugin : null;
    }

    public void SetPluginInCache(Plugin plugin, DeviceInfo deviceInfo)
    {
        string cacheKey = deviceInfo.ToCacheKey();

        // Set replaces any existing entry under the same key, so storing the same device again
        // restarts its 60-minute lifetime.
        _cache.Set(cacheKey, plugin, new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = _cacheDuration,
            Size = 1
        });
    }

    public void InvalidatePluginInCache(DeviceInfo deviceInfo)
    {
        string cacheKey = deviceInfo.ToCacheKey();
        _cache.Remove(cacheKey);
    }

    public void InvalidateAll()
    {
        // Compact with 100% removes all entries without disposing the cache
        _cache.Compact(1.0);
    }
}
