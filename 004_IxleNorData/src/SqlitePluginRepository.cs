/*
 * Stores and queries plugin records and their parameters through Entity Framework Core, using a
 * context factory so that each method opens its own short-lived context and disposes it on return.
 * Read methods mostly use AsNoTracking, so the entities they return are detached. Write methods
 * load tracked entities, change them and save them in one call, then notify the optional
 * LibraryChanges listener. BuildQuery is the shared starting point for the Find methods and adds
 * eager loads chosen by flags. UpsertAsync matches on Identifier plus Format and merges parameters
 * by UniqueId, keeping any removed parameter that a mapping still references.
 */
using Microsoft.EntityFrameworkCore;

using IxleNor.Core;
using IxleNor.Core.Devices;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Sync;

namespace IxleNor.Data;

public class SqlitePluginRepository : IPluginRepository
{
    #region Constructor & Variables
    /// <summary>
    /// Each call creates a new context from this factory, so no tracked state carries over between
    /// calls.
    /// </summary>
    private readonly IDbContextFactory<IxleNorDbContext> factory;
    /// <summary>
    /// When this is null, writes still save but send no change notifications.
    /// </summary>
    private LibraryChanges? changes;

    public SqlitePluginRepository(IDbContextFactory<IxleNorDbContext> factory, LibraryChanges? changes = null)
    {
        this.factory = factory;
        this.changes = changes;
    }
    #endregion

    #region Access Functions
    /// <summary>
    /// Plugins whose scan failed are left out, and the rest are sorted by VendorPrefixedName.
    /// </summary>
    public async Task<IReadOnlyList<Plugin>> GetAllAsync()
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins
            .Where(p => !p.ScanningFailed)
            .OrderBy(p => p.VendorPrefixedName)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// Unlike GetAllAsync, this lookup does not filter out plugins whose scan failed.
    /// </summary>
    public async Task<Plugin?> GetByIdAsync(int id)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id);
    }

    public async Task<Plugin?> GetByNameAndFormatAsync(string name, PluginFormat format)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Name == name && p.Format == format);
    }

    /// <summary>
    /// Matches on name alone, so the same name in several formats can match. With no ordering,
    /// which of those rows comes back is left to the database.
    /// </summary>
    public async Task<Plugin?> GetByNameAsync(string name)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Name == name);
    }

    /// <summary>
    /// Results are ordered by parameter Index. GetParametersFromPluginAsync returns the same rows
    /// unordered.
    /// </summary>
    public async Task<IReadOnlyList<Parameter>> GetParametersAsync(int pluginId)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Parameters
            .Where(p => p.PluginId == pluginId)
            .OrderBy(p => p.Index)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// The query is wrapped in % on both sides, so it matches anywhere in Name or
    /// VendorPrefixedName. For example, "comp" matches "Compressor". Plugins whose scan failed are
    /// excluded.
    /// </summary>
    public async Task<IReadOnlyList<Plugin>> SearchByNameAsync(string query)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins
            .Where(p => !p.ScanningFailed && (
                EF.Functions.Like(p.Name, $"%{query}%") ||
                EF.Functions.Like(p.VendorPrefixedName, $"%{query}%")))
            .OrderBy(p => p.VendorPrefixedName)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// AnyAsync returns only a bool and materializes no entities, so no tracking setting is needed
    /// here.
    /// </summary>
    public async Task<bool> ExistsAsync(int id)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins.AnyAsync(p => p.Id == id);
    }

    public async Task<bool> ExistsByIdentifierAsync(string identifier)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins.AnyAsync(p => p.Identifier == identifier);
    }

    public async Task<Plugin?> FindByIdentifierAsync(string identifier)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Plugins
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Identifier == identifier);
    }

    public async Task<Plugin?> FindByIdAsync(int id,
        PluginIncludes includes = PluginIncludes.None)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await BuildQuery(db, includes).FirstOrDefaultAsync(p => p.Id == id);
    }

    /// <summary>
    /// Requires an exact match on all four of name, vendor, version and format.
    /// </summary>
    public async Task<Plugin?> FindByDeviceInfoAsync(DeviceInfo deviceInfo,
        PluginIncludes includes = PluginIncludes.None)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await BuildQuery(db, includes).FirstOrDefaultAsync(p =>
            p.Name == deviceInfo.Name &&
            p.Vendor == deviceInfo.Vendor &&
            p.Version == deviceInfo.Version &&
            p.Format == deviceInfo.Format);
    }

    /// <summary>
    /// Ignores vendor and version. A plugin matches on name and format if it has at least as many
    /// automatable parameters as the device reports. For example, a device reporting 12 matches a
    /// plugin with 15 automatable parameters but not one with 10.
    /// </summary>
    public async Task<Plugin?> FindByFuzzyMatchAsync(DeviceInfo deviceInfo,
        PluginIncludes includes = PluginIncludes.None)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await BuildQuery(db, includes)
            .Where(p => p.Name == deviceInfo.Name && p.Format == deviceInfo.Format)
            .Where(p => p.Parameters.Count(param => param.Automatable) >= deviceInfo.NumParameters)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// This query tracks its result, unlike the other reads, although the context is disposed on
    /// return.
    /// </summary>
    public async Task<PluginBackgroundImage?> GetBackgroundImageAsync(uint id)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.PluginBackgroundImages.FirstOrDefaultAsync(p => p.Id == id);
    }

    public async Task<ICollection<Parameter>> GetParametersFromPluginAsync(int pluginId)
    {
        await using var db = await factory.CreateDbContextAsync();
        return await db.Parameters
            .Where(p => p.PluginId == pluginId)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// The flags can be combined, so Parameters | Profiles loads both collections. The returned
    /// query must run while the caller's context is still open.
    /// </summary>
    private static IQueryable<Plugin> BuildQuery(IxleNorDbContext db,
        PluginIncludes includes = PluginIncludes.None)
    {
        IQueryable<Plugin> query = db.Plugins.AsNoTracking();

        if (includes.HasFlag(PluginIncludes.Parameters))
            query = query.Include(p => p.Parameters);

        if (includes.HasFlag(PluginIncludes.Profiles))
            query = query.Include(p => p.Profiles);

        return query;
    }
    #endregion

    #region Update Functions
    /// <summary>
    /// Names and vendors are trimmed on both sides before they are compared. Only rows whose
    /// category actually differs are loaded.
    /// </summary>
    public async Task SetTallavikCategoryAsync(string name, string vendor, string tallavikCategory)
    {
        await using var db = await factory.CreateDbContextAsync();
        var wantedName = name.Trim();
        var wantedVendor = vendor.Trim();

        var plugins = await db.Plugins
            .Where(p => p.Name.Trim() == wantedName &&
                        p.Vendor.Trim() == wantedVendor &&
                        p.TallavikCategory != tallavikCategory)
            .ToListAsync();

        // If nothing needs changing, the method returns without saving or sending a notification.
        if (plugins.Count == 0) return;

        foreach (var plugin in plugins)
        {
            plugin.TallavikCategory = tallavikCategory;
            plugin.UpdatedAt = DateTime.UtcNow;
        }

        await db.SaveChangesAsync();
        changes?.Raise();
    }

    /// <summary>
    /// The match on Identifier plus Format is loaded tracked, together with its parameters, so that
    /// the edits below are detected by SaveChangesAsync.
    /// </summary>
    public async Task UpsertAsync(Plugin plugin)
    {
        await using var db = await factory.CreateDbContextAsync();

        var existing = await db.Plugins
            .Include(p => p.Parameters)
            .FirstOrDefaultAsync(p =>
                p.Identifier == plugin.Identifier &&
                p.Format == plugin.Format);
        var isNew = existing == null;

        if (isNew)
        {
            // A new plugin gets both timestamps and its computed VendorPrefixedName. Adding it
            // also inserts the parameters attached to it.
            plugin.CreatedAt = DateTime.UtcNow;
            plugin.UpdatedAt = DateTime.UtcNow;
            plugin.UpdateVendorPrefixedName();
            db.Plugins.Add(plugin);
        }
        else
        {
            // This must be computed before the fields are copied below; afterwards every
            // comparison would be equal.
            var shouldUpdateArtwork = existing!.Name != plugin.Name
                || existing.Vendor != plugin.Vendor
                || existing.Version != plugin.Version
                || existing.BundleName != plugin.BundleName;
            // Only these fields are overwritten. Identifier, Format, CreatedAt and
            // TallavikCategory keep their stored values.
            existing!.Name = plugin.Name;
            existing.Version = plugin.Version;
            existing.Vendor = plugin.Vendor;
            existing.Category = plugin.Category;
            existing.Path = plugin.Path;
            existing.Type = plugin.Type;
            existing.BundleName = plugin.BundleName;
            existing.ScanningFailed = plugin.ScanningFailed;
            existing.ScanningErrorMessage = plugin.ScanningErrorMessage;
            existing.UpdatedAt = DateTime.UtcNow;
            existing.UpdateVendorPrefixedName();
            // Writes the stored row's Id back into the caller's object.
            plugin.Id = existing.Id;
            
            // When a name, vendor, version or bundle change hits a plugin already marked Checked,
            // the plugin goes back to NotChecked and its PluginSyncStatus row is deleted.
            if (shouldUpdateArtwork && 
                existing.SyncStatus == SyncStatus.Checked)
            {
                existing.SyncStatus = SyncStatus.NotChecked;
                var status = await db.PluginSyncStatuses
                    .FirstOrDefaultAsync(x => x.PluginId == existing.Id);
                if (status is not null)
                {
                    db.PluginSyncStatuses.Remove(status);
                }
            }
        }

        // The merge runs only for existing plugins. A null or empty incoming list leaves the
        // stored parameters untouched.
        if (!isNew && plugin.Parameters is { Count: > 0 })
        {
            // ToDictionary throws if either list holds a duplicate UniqueId. Keys are compared
            // with ordinal, case-sensitive comparison.
            var existingByUniqueId = existing!.Parameters
                .ToDictionary(p => p.UniqueId, StringComparer.Ordinal);
            var newByUniqueId = plugin.Parameters
                .ToDictionary(p => p.UniqueId, StringComparer.Ordinal);

            foreach (var newParam in plugin.Parameters)
            {
                if (existingByUniqueId.TryGetValue(newParam.UniqueId, out var existingParam))
                {
                    // Matched parameters are updated in place and keep their Id, so rows that
                    // refer to them stay valid.
                    existingParam.Index = newParam.Index;
                    existingParam.Name = newParam.Name;
                    existingParam.AlternateName = newParam.AlternateName;
                    existingParam.Steps = newParam.Steps;
                    existingParam.Discrete = newParam.Discrete;
                    existingParam.Boolean = newParam.Boolean;
                    existingParam.MetaParameter = newParam.MetaParameter;
                    existingParam.Automatable = newParam.Automatable;
                    existingParam.Orientation = newParam.Orientation;
                    existingParam.Unit = newParam.Unit;
                    existingParam.DefaultValue = newParam.DefaultValue;
                    existingParam.ValueStrings = newParam.ValueStrings;
                    existingParam.Bypass = newParam.Bypass;
                }
                else
                {
                    // The new parameter is linked by foreign key only. Clearing the navigation
                    // keeps EF from also trying to track the incoming plugin object.
                    newParam.PluginId = existing.Id;
                    newParam.Plugin = null!;
                    db.Parameters.Add(newParam);
                }
            }

            // For example, with stored {a,b,c} and incoming {b,c,d}: b and c were updated above, d
            // was added, and a is the only removal candidate.
            var removedUniqueIds = existingByUniqueId.Keys
                .Except(newByUniqueId.Keys, StringComparer.Ordinal)
                .ToList();

            if (removedUniqueIds.Count > 0)
            {
                var removedIds = removedUniqueIds
                    .Select(uid => existingByUniqueId[uid].Id)
                    .ToList();

                // Check if any of the removed parameters are still referenced by parameter mappings.
                var referencedIds = await db.ParameterMappings
                    .Where(pm => removedIds.Contains(pm.ParameterId))
                    .Select(pm => pm.ParameterId)
                    .Distinct()
                    .ToListAsync();

                // Candidates that a ParameterMapping still references are kept, so only
                // unreferenced parameters are deleted.
                var parametersToRemove = existing.Parameters
                    .Where(p => removedUniqueIds.Contains(p.UniqueId) &&
                                !referencedIds.Contains(p.Id))
                    .ToList();

                db.Parameters.RemoveRange(parametersToRemove);
            }
        }

        // All plugin, sync-status and parameter changes are committed together by this one save.
        await db.SaveChangesAsync();
        changes?.Raise();

        // RaiseAdded runs after the save, so the plugin object it receives already carries its
        // database Id.
        if (isNew)
        {
            changes?.RaiseAdded(plugin);
        }
    }
    #endregion

    #region Remove Functions
    /// <summary>
    /// An unknown id does nothing and sends no notification. Parameters are removed explicitly
    /// together with the plugin.
    /// </summary>
    public async Task RemoveAsync(int id)
    {
        await using var db = await factory.CreateDbContextAsync();
        var plugin = await db.Plugins
            .Include(p => p.Parameters)
            .FirstOrDefaultAsync(p => p.Id == id);

        if (plugin != null)
        {
            db.Parameters.RemoveRange(plugin.Parameters);
            db.Plugins.Remove(plugin);
            await db.SaveChangesAsync();
            changes?.Raise();
        }
    }
    #endregion

    #region Update Parameters
    public async Task UpdateParametersAsync(ICollection<Parameter> parameters)
    {
        await using var db = await factory.CreateDbContextAsync();
        // UpdateRange attaches the given detached entities and marks them for update, so every
        // column of each entity is written from the objects passed in.
        db.Parameters.UpdateRange(parameters);
        await db.SaveChangesAsync();
        changes?.Raise();
    }
    #endregion
}
