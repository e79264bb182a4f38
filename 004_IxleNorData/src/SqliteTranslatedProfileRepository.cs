using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Controllers;
using IxleNor.Core.Profiles;

namespace IxleNor.Data;

/// <summary>
/// SQLite-backed translated profile repository.
/// Stores and retrieves translations of profiles to specific controller layouts.
/// </summary>
public class SqliteTranslatedProfileRepository : ITranslatedProfileRepository
{
    private readonly IxleNorDbContext _db;

    /// <summary>
    /// Initializes a new instance of SqliteTranslatedProfileRepository with the specified database context.
    /// </summary>
    /// <param name="db">Database context used for querying and saving translated profiles.</param>
    public SqliteTranslatedProfileRepository(IxleNorDbContext db)
    {
        _db = db;
    }

    // --- ITranslatedProfileRepository ---

    /// <summary>
    /// Retrieves a translated profile by source profile and target controller layout identifiers.
    /// Returns null if no translation exists for the given combination.
    /// </summary>
    public async Task<TranslatedProfile?> GetAsync(int profileId, int controllerLayoutId)
    {
        return await _db.TranslatedProfiles
            .Include(t => t.Slots)
            .AsNoTracking()
            .FirstOrDefaultAsync(t =>
                t.ProfileId == profileId &&
                t.ControllerLayoutId == controllerLayoutId);
    }

    /// <summary>
    /// Persists a translated profile. Inserts a new entity if none exists for the given
    /// profile and controller layout, or updates the existing one including all slot rows.
    /// </summary>
    /// <returns>The saved entity with its generated <see cref="TranslatedProfile.Id"/> populated.</returns>
    public async Task<TranslatedProfile> SaveAsync(TranslatedProfile translation)
    {
        // Tracked, not AsNoTracking, because the slot collection is replaced in place and saved
        // through this context.
        var existing = await _db.TranslatedProfiles
            .Include(t => t.Slots)
            .FirstOrDefaultAsync(t =>
                t.ProfileId == translation.ProfileId &&
                t.ControllerLayoutId == translation.ControllerLayoutId);

        if (existing is null)
        {
            translation.CreatedAt = DateTime.UtcNow;
            translation.UpdatedAt = DateTime.UtcNow;
            _db.TranslatedProfiles.Add(translation);
        }
        else
        {
            existing.UpdatedAt = DateTime.UtcNow;
            // Removing the slot rows and clearing the collection both matter: without the clear,
            // the tracked list would still hold deleted rows next to the new ones.
            _db.TranslatedProfileSlots.RemoveRange(existing.Slots);
            existing.Slots.Clear();

            foreach (var slot in translation.Slots)
            {
                // Resetting the key makes EF insert each slot as a new row instead of updating or
                // colliding with an existing id.
                slot.Id = 0;
                slot.TranslatedProfileId = existing.Id;
                existing.Slots.Add(slot);
            }

            // Callers get the tracked, stored entity, so its Id is the existing one rather than
            // whatever the incoming object carried.
            translation = existing;
        }

        await _db.SaveChangesAsync();
        return translation;
    }
}
