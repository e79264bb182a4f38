/*
 * Profile storage for plugins, backed by a database through short-lived contexts from a factory:
 * each call opens its own context and disposes it before returning. Reads are no-tracking and can
 * pull in pages and mappings on request through BuildQuery. Writes load the rows they change, save
 * them, and only then raise the optional change channel, so listeners never hear about a failed
 * save. Default-profile calls keep at most one IsDefault row per plugin when they claim one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Data;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;

namespace IxleNor.Data
{
    public class SqliteProfileRepository : IProfileRepository
    {
        private readonly IDbContextFactory<IxleNorDbContext> _db;

        /// Optional change channel raised after committed writes.
        private readonly LibraryChanges? _changes;

        public SqliteProfileRepository(
            IDbContextFactory<IxleNorDbContext> factory,
            LibraryChanges? changes = null)
        {
            _db = factory;
            _changes = changes;
        }

        /// <summary>
        /// Sorting IsDefault rows first returns the default when one exists; with no default it
        /// returns some other profile of the plugin in no set order, and null only when the plugin
        /// has no profiles.
        /// </summary>
        public async Task<Profile?> GetDefaultForPluginAsync(int pluginId, ProfileIncludes includes = ProfileIncludes.None)
        {
            await using var db = await _db.CreateDbContextAsync();
            return await BuildQuery(db, includes)
                .Where(p => p.PluginId == pluginId)
                .OrderByDescending(p => p.IsDefault ? 1 : 0)
                .FirstOrDefaultAsync();
        }

        public async Task<Profile?> GetByIdAsync(int profileId, ProfileIncludes includes = ProfileIncludes.None)
        {
            await using var db = await _db.CreateDbContextAsync();
            return await BuildQuery(db, includes)
                .FirstOrDefaultAsync(p => p.Id == profileId);
        }

        /// <summary>
        /// AsSplitQuery loads the collections through separate queries rather than one wide join.
        /// The ParameterMappings flag loads pages, mappings and each mapping's parameter, and it
        /// also covers pages. Pages alone loads only the page rows.
        /// </summary>
        private static IQueryable<Profile> BuildQuery(IxleNorDbContext db, ProfileIncludes includes = ProfileIncludes.None)
        {
            IQueryable<Profile> query = db.Profiles.AsNoTracking().AsSplitQuery();

            if (includes.HasFlag(ProfileIncludes.ParameterMappings))
            {
                query = query
                    .Include(p => p.ProfilePages)
                    .ThenInclude(pp => pp.ParameterMappings)
                    .ThenInclude(pm => pm.Parameter);
            }
            else if (includes.HasFlag(ProfileIncludes.ParameterMappings))
            {
                query = query
                    .Include(p => p.ProfilePages)
                    .ThenInclude(pp => pp.ParameterMappings);
            }
            else if (includes.HasFlag(ProfileIncludes.Pages))
            {
                query = query.Include(p => p.ProfilePages);
            }

            return query;
        }

        public async Task<IReadOnlyList<Profile>> GetProfilesForPlugin(int pluginId)
        {
            await using var db = await _db.CreateDbContextAsync();
            return await db.Profiles.AsNoTracking()
                .Where(p => p.PluginId == pluginId)
                .ToListAsync();
        }

        /// <summary>
        /// Matches on profile.Id, so a new profile, whose Id matches no stored row, goes through
        /// the insert path.
        /// </summary>
        public async Task UpsertAsync(Profile profile)
        {
            await using var db = await _db.CreateDbContextAsync();

            var existing = await db.Profiles
                .Include(p => p.ProfilePages)
                .ThenInclude(pp => pp.ParameterMappings)
                .FirstOrDefaultAsync(p => p.Id == profile.Id);

            if (existing == null)
            {
                // The profile, its pages and mappings are new rows; a stored row they point at,
                // such as the plugin or a parameter, is referenced, not inserted again.
                db.ChangeTracker.TrackGraph(profile, node => node.Entry.State =
                    node.Entry.Entity is not (Profile or ProfilePage or ParameterMapping) && node.Entry.IsKeySet
                        ? EntityState.Unchanged
                        : EntityState.Added);
            }
            else
            {
                // Only these scalar fields are copied onto the tracked row; anything else on the
                // incoming profile is ignored on update.
                existing.Name = profile.Name;
                existing.IsDefault = profile.IsDefault;
                existing.ProfileType = profile.ProfileType;
                existing.CloudProfileId = profile.CloudProfileId;
                existing.CloudProfilePublicId = profile.CloudProfilePublicId;
                existing.OwnerId = profile.OwnerId;

                // Old pages and their mappings are deleted outright rather than merged, so saving
                // replaces the whole page set with the incoming one.
                if (existing.ProfilePages?.Count > 0)
                {
                    db.ParameterMappings.RemoveRange(existing.ProfilePages.SelectMany(pp => pp.ParameterMappings));
                    db.ProfilePages.RemoveRange(existing.ProfilePages);
                }

                existing.ProfilePages = profile.ProfilePages;
            }

            await db.SaveChangesAsync();
            _changes?.Raise();
        }

        public async Task RemoveAsync(int profileId)
        {
            await using var db = await _db.CreateDbContextAsync();
            var profile = await db.Profiles
                .Include(p => p.ProfilePages)
                .ThenInclude(pp => pp.ParameterMappings)
                .FirstOrDefaultAsync(p => p.Id == profileId);
            // An unknown id is a no-op: nothing is saved and no change is raised.
            if (profile != null)
            {
                db.Profiles.Remove(profile);
                await db.SaveChangesAsync();
                _changes?.Raise();
            }
        }

        /// <summary>
        /// Every profile of the plugin gets IsDefault set to whether its Id equals profileId. For
        /// example, with profiles 1 (default) and 2 and profileId 2, profile 1 becomes non-default
        /// and profile 2 becomes default. An id outside the plugin leaves every profile
        /// non-default.
        /// </summary>
        public async Task SetDefaultAsync(int pluginId, int profileId)
        {
            await using var db = await _db.CreateDbContextAsync();
            var profiles = await db.Profiles.Where(p => p.PluginId == pluginId).ToListAsync();
            foreach (var p in profiles)
            {
                p.IsDefault = p.Id == profileId;
            }
            await db.SaveChangesAsync();
            _changes?.Raise();
        }

        /// <summary>
        /// Inspects the plugin's existing profiles and decides inside one
        /// transaction. When the predicate claims, the target becomes the
        /// single default; when it declines, the target is made non-default.
        /// </summary>
        public async Task<bool> TryClaimDefaultAsync(
            int pluginId, int profileId,
            System.Func<IReadOnlyList<Profile>, bool> mayClaim)
        {
            await using var db = await _db.CreateDbContextAsync();
            // The read, the predicate and the write share one transaction. If mayClaim or the save
            // throws, the transaction is disposed without a commit, so nothing is kept and no
            // change is raised.
            await using var transaction = await db.Database.BeginTransactionAsync();

            var profiles = await db.Profiles
                .Where(p => p.PluginId == pluginId).ToListAsync();

            bool claimed = mayClaim(profiles);
            foreach (var p in profiles)
            {
                // On a decline, only the target is cleared. For example, with profile 1 the
                // default and target 2, profile 1 stays default and profile 2 becomes false.
                if (claimed)
                    p.IsDefault = p.Id == profileId;
                else if (p.Id == profileId)
                    p.IsDefault = false;
            }

            await db.SaveChangesAsync();
            await transaction.CommitAsync();
            _changes?.Raise();
            return claimed;
        }
    }
}
