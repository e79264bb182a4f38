/*
 * Builds an IxleNorDbContext for EF Core design-time tooling: sets up AppEnvironment, then points
 * SQLite at the Debug-channel database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using IxleNor.Core.FeatureGates;
using IxleNor.Core.Platform;

namespace IxleNor.Data;

/// <summary>
/// Factory for EF Core design-time operations (migrations, database updates).
/// </summary>
public class IxleNorDbContextDesignTimeFactory :
    IDesignTimeDbContextFactory<IxleNorDbContext>
{
    public IxleNorDbContext CreateDbContext(string[] args)
    {
        // Runs before the directory check and connection-string lookup, so those calls come after
        // configuration.
        AppEnvironment.Configure("Tallavik", "Tallavik");
        AppEnvironment.EnsureWorkingDirectoryExists();

        var optionsBuilder = new DbContextOptionsBuilder<IxleNorDbContext>();
        optionsBuilder.UseSqlite(AppEnvironment.GetSqliteConnectionString(
            ChannelDatabaseName.For("tallavik", ReleaseChannel.Debug)));

        // The tooling's args are ignored, so every run uses the same database.
        return new IxleNorDbContext(optionsBuilder.Options);
    }
}
