/*
 * Returns the stored controller layout for a rows-by-columns grid, translating and saving a new
 * one when none exists. It checks without locking first, then checks again under a semaphore
 * before saving, so concurrent callers in this process share one saved layout.
 */
using IxleNor.Core.Controllers;

namespace IxleNor.Runtime.Controllers;

public class ControllerLayoutService
{
    private readonly IControllerLayoutRepository _layouts;

    public ControllerLayoutService(IControllerLayoutRepository layouts)
    {
        _layouts = layouts;
    }

    /// <summary>
    /// Static, so it is shared by every instance of this service, not just one.
    /// </summary>
    private static readonly SemaphoreSlim _lock = new(1, 1);

    public async Task<ControllerLayout> GetOrCreateAsync(int rows, int columns)
    {
        var existing = await _layouts.GetByGridAsync(rows, columns).ConfigureAwait(false);
        if (existing != null)
            return existing;

        await _lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Another caller may have saved this grid while this one waited for the lock.
            var again = await _layouts.GetByGridAsync(rows, columns).ConfigureAwait(false);
            if (again == null)
            {
                var translated = ProfileTranslator.Translate(rows, columns);
                again = await _layouts.SaveAsync(translated).ConfigureAwait(false);
            }

            return again;
        }
        finally
        {
            _lock.Release();
        }
    }
}
