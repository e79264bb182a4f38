using Microsoft.Extensions.Caching.Memory;
using IxleNor.Core.Controllers;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Controllers;

/// <summary>
/// Cache-first service. Returns an existing TranslatedProfile if found;
/// otherwise delegates to the injected strategy and persists the result.
/// Uses a SemaphoreSlim per profile and layout to prevent concurrent translations of the same pair.
/// </summary>
public class ProfileTranslationService
{
    // Per-profile locks with sliding expiry -- entries auto-evict after 5 min idle
    private static readonly MemoryCache _locks = new(new MemoryCacheOptions());
    /// <summary>
    /// Sliding expiry renews on each lookup, so a lock in use is not evicted and replaced
    /// mid-translation.
    /// </summary>
    private static readonly TimeSpan _lockExpiry = TimeSpan.FromMinutes(5);

    private ITranslatedProfileRepository repository;
    private IProfileTranslationStrategy strategy;

    public ProfileTranslationService(ITranslatedProfileRepository repository, IProfileTranslationStrategy strategy)
    {
        this.repository = repository;
        this.strategy = strategy;
    }

    public async Task<TranslatedProfile> GetOrCreateAsync(Profile profile, ControllerLayout layout)
    {
        var key = (profile.Id, layout.Id);
        // Keyed by the (profile, layout) pair, so different layouts for one profile translate in
        // parallel. GetOrCreate is not atomic, so it runs under a lock and every caller of one pair
        // gets the same semaphore.
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            semaphore = _locks.GetOrCreate(key, entry =>
            {
                entry.SlidingExpiration = _lockExpiry;
                return new SemaphoreSlim(1, 1);
            })!;
        }

        await semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // Checked again under the lock so a caller that waited returns the translation saved
            // by the one before it.
            TranslatedProfile? existing = await repository.GetAsync(profile.Id, layout.Id).ConfigureAwait(false);
            if (existing is not null)
            {
                return existing;
            }

            TranslatedProfile translated = strategy.Translate(profile, layout);
            // The value returned by SaveAsync is passed on, not the local object.
            return await repository.SaveAsync(translated).ConfigureAwait(false);
        }
        finally
        {
            // Released in finally so a failing repository or strategy does not leave the pair
            // locked.
            semaphore.Release();
        }
    }
}
