/*
 * Reads a plugin's default profile from SQLite. The options are built once in the constructor, and
 * each call opens and disposes its own context, so no connection is held between calls. The lookup
 * finds the plugin by identifier, then its default profile, then joins that profile's mappings
 * with their parameters and pages. It returns null if the plugin or the default profile is
 * missing, and an empty mapping list if the profile has no mappings.
 */
using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Controls;
using IxleNor.Core.Garrotia;

namespace IxleNor.Data.Garrotia;

public class SqliteGarrotiaSource : IGarrotiaSource
{
    private readonly DbContextOptions<GarrotiaDbContext> _options;

    public SqliteGarrotiaSource(string connectionString)
    {
        _options = new DbContextOptionsBuilder<GarrotiaDbContext>()
            .UseSqlite(connectionString)
            .Options;
    }

    public async Task<GarrotiaPluginProfile?> GetDefaultProfileAsync(string pluginIdentifier)
    {
        await using var ctx = new GarrotiaDbContext(_options);

        var plugin = await ctx.Plugins.FirstOrDefaultAsync(p => p.Identifier == pluginIdentifier);
        if (plugin is null) return null;

        var profile = await ctx.Profiles
                                .Where(p => p.PluginId == plugin.Id && p.IsDefault)
                                .FirstOrDefaultAsync();
        if (profile is null) return null;

        // Inner joins drop any mapping whose parameter or page row does not exist.
        var paramMappings = await (
            from m in ctx.ParameterMappings
            join par in ctx.Parameters on m.ParameterId equals par.Id
            join page in ctx.ProfilePages on m.ProfilePageId equals page.Id
            where page.ProfileId == profile.Id
            orderby m.DeviceIndex
            select new GarrotiaParameterMapping(
                par.Id,
                par.Name,
                m.DeviceIndex,
                page.PageIndex,
                page.PageName,
                (ControlType)m.ControlType,
                (ControlBehaviorType)m.ControlBehaviorType,
                m.Steps,
                m.MinValue,
                m.MaxValue)).ToListAsync();

        // The caller's identifier is reused here, not a value read from the row.
        return new GarrotiaPluginProfile(pluginIdentifier, profile.Name, paramMappings);
    }
}
