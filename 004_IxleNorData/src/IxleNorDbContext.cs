using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Cloud;
using IxleNor.Core.FeatureGates;
using IxleNor.Core.Controllers;
using IxleNor.Core.NodeImport;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plans;
using IxleNor.Core.Plugins;
using IxleNor.Core.Platform;
using IxleNor.Core.Profiles;
using IxleNor.Core.Sync;

namespace IxleNor.Data;

/// <summary>
/// Entity Framework Core database context for IxleNor.
/// Configures the SQLite schema with entity configurations and relationship setup.
/// </summary>
public class IxleNorDbContext : DbContext
{
    /// <summary>
    /// Default parameterless constructor for EF Core design-time tools (migrations, scaffolding).
    /// Connection is configured via OnConfiguring or provided later.
    /// </summary>
    public IxleNorDbContext()
    {
    }

    /// <summary>
    /// Initializes a new instance of IxleNorDbContext with the specified context options.
    /// </summary>
    public IxleNorDbContext(DbContextOptions options) : base(options)
    {
    }

    /// <summary>
    /// Plugins available in the system, containing profiles and parameter schemas.
    /// </summary>
    public DbSet<Plugin> Plugins { get; set; }

    /// <summary>
    /// Individual input parameters (sliders, buttons) with their type and constraints.
    /// </summary>
    public DbSet<Parameter> Parameters { get; set; }

    /// <summary>
    /// Background image assets for plugin user interfaces.
    /// </summary>
    public DbSet<PluginBackgroundImage> PluginBackgroundImages { get; set; }

    /// <summary>
    /// User-configured profiles belonging to specific plugins, containing ordered pages.
    /// </summary>
    public DbSet<Profile> Profiles { get; set; }

    /// <summary>
    /// Pages within a profile grouping parameter mappings.
    /// </summary>
    public DbSet<ProfilePage> ProfilePages { get; set; }

    /// <summary>
    /// Links a <see cref="Parameter"/> to the slot it occupies within a <see cref="ProfilePage"/>.
    /// </summary>
    public DbSet<ParameterMapping> ParameterMappings { get; set; }

    /// <summary>
    /// Per-plugin synchronization status rows.
    /// </summary>
    public DbSet<PluginSyncStatus> PluginSyncStatuses { get; set; }

    /// <summary>
    /// Configuration files belonging to plugins, unique per plugin and type.
    /// </summary>
    public DbSet<ConfigurationFile> ConfigurationFiles { get; set; }

    /// <summary>
    /// Detected host hardware gamepads/halves participating in controller layouts.
    /// </summary>
    public DbSet<ControllerDevice> ControllerDevices { get; set; }

    /// <summary>
    /// Slot topology inside a <see cref="ControllerDevice"/> (face buttons, sticks, trackpads, etc.).
    /// </summary>
    public DbSet<ControllerSlot> ControllerSlots { get; set; }

    /// <summary>
    /// Named controller layouts.
    /// </summary>
    public DbSet<ControllerLayout> ControllerLayouts { get; set; }

    /// <summary>
    /// Slot topology of a <see cref="ControllerLayout"/>; mirrors <see cref="ControllerSlot"/>
    /// at the layout scope.
    /// </summary>
    public DbSet<ControllerLayoutSlot> ControllerLayoutSlots { get; set; }

    /// <summary>
    /// Cached translations of a profile to a specific <see cref="ControllerLayout"/>.
    /// </summary>
    public DbSet<TranslatedProfile> TranslatedProfiles { get; set; }

    /// <summary>
    /// Per-slot rows of a <see cref="TranslatedProfile"/>.
    /// </summary>
    public DbSet<TranslatedProfileSlot> TranslatedProfileSlots { get; set; }

    /// <summary>
    /// Cached ranked profile pairings from the cloud, stored as a local cache for offline access.
    /// </summary>
    public DbSet<RankedProfile> RankedProfiles { get; set; }

    /// <summary>
    /// Individual parameter+change pairs within a ranked profile, ordered by rank.
    /// </summary>
    public DbSet<RankedParameterPair> RankedParameterPairs { get; set; }

    /// <summary>
    /// Stored auth tokens for session persistence across app restarts.
    /// </summary>
    public DbSet<AuthToken> AuthTokens { get; set; }

    /// <summary>Cached subscription entitlement snapshots.</summary>
    public DbSet<CachedEntitlement> CachedEntitlements { get; set; }

    /// <summary>Garrotia grant rows.</summary>
    public DbSet<GarrotiaGrant> GarrotiaGrants { get; set; }

    /// <summary>Cached import results for profiles fetched from Tallavik Nodes.</summary>
    public DbSet<NodeProfileImport> NodeProfileImports { get; set; }

    /// <inheritdoc/>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options passed through the constructor win; the fallback below applies only to the
        // parameterless constructor, such as design-time tooling.
        if (optionsBuilder.IsConfigured)
            return;

        // The fallback always targets the stable-channel database, whatever channel the app runs
        // under.
        var connectionString = AppEnvironment.GetSqliteConnectionString(
            ChannelDatabaseName.For("tallavik", ReleaseChannel.Production));
        optionsBuilder.UseSqlite(connectionString);
    }

    /// <summary>
    /// Ensures the database is created and applies pending migrations.
    /// </summary>
    public void InitializeDatabase()
    {
        // Migrate creates the file when absent and applies pending migrations; it is not combined
        // with EnsureCreated, which would bypass the migration history.
        Database.Migrate();
    }

    /// <inheritdoc/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Plugin>(e =>
        {
            e.HasMany(p => p.Parameters)
                .WithOne(p => p.Plugin)
                .HasForeignKey(p => p.PluginId);

            e.HasMany(p => p.Profiles)
                .WithOne(p => p.Plugin)
                .HasForeignKey(p => p.PluginId);
        });

        modelBuilder.Entity<Profile>(e =>
        {
            e.HasMany(p => p.ProfilePages)
                .WithOne(pp => pp.Profile)
                .HasForeignKey(pp => pp.ProfileId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ProfilePage>(e =>
        {
            e.HasMany(pp => pp.ParameterMappings)
                .WithOne(pm => pm.ProfilePage)
                .HasForeignKey(pm => pm.ProfilePageId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ParameterMapping>(e =>
        {
            // Restrict stops deleting a parameter that any page mapping still points at; the
            // delete fails instead of removing mappings silently.
            e.HasOne(pm => pm.Parameter)
                .WithMany()
                .HasForeignKey(pm => pm.ParameterId)
                .OnDelete(DeleteBehavior.Restrict);

            // These three members are runtime state only and get no columns, so they reset
            // whenever a mapping is loaded.
            e.Ignore(pm => pm.DeviceValue);
            e.Ignore(pm => pm.DeviceValueDirty);
            e.Ignore(pm => pm.CurrentSteps);
        });

        modelBuilder.Entity<Parameter>(e =>
        {
            // The string list is stored as one JSON text column. A stored JSON null reads back as
            // an empty list, so the property is never null after loading.
            e.Property(p => p.ValueStrings)
                .HasConversion(
                    v => System.Text.Json.JsonSerializer.Serialize(v, (System.Text.Json.JsonSerializerOptions?)null),
                    v => System.Text.Json.JsonSerializer.Deserialize<List<string>>(v, (System.Text.Json.JsonSerializerOptions?)null) ?? new List<string>());
        });

        modelBuilder.Entity<PluginSyncStatus>(e =>
        {
            // One-to-one: each plugin has at most one sync status row, keyed by PluginId, and it
            // goes when the plugin is deleted.
            e.HasOne(s => s.Plugin)
                .WithOne()
                .HasForeignKey<PluginSyncStatus>(s => s.PluginId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ConfigurationFile>(e =>
        {
            // The table name is pinned to the singular form, unlike the other tables that follow
            // their DbSet names.
            e.ToTable("ConfigurationFile");

            // At most one configuration file of each type per plugin; a second insert with the
            // same pair fails on save.
            e.HasIndex(c => new { c.PluginId, c.Type }).IsUnique();

            e.HasOne(c => c.Plugin)
                .WithMany(p => p.ConfigurationFiles)
                .HasForeignKey(c => c.PluginId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ControllerDevice>(e =>
        {
            e.HasMany(d => d.Slots)
                .WithOne(s => s.ControllerDevice)
                .HasForeignKey(s => s.ControllerDeviceId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ControllerLayout>(e =>
        {
            e.HasMany(l => l.Slots)
                .WithOne(s => s.ControllerLayout)
                .HasForeignKey(s => s.ControllerLayoutId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<RankedProfile>(e =>
        {
            // One cached ranking per plugin identifier, which the repository upsert relies on when
            // it looks rows up by that identifier.
            e.HasIndex(r => r.PluginIdentifier).IsUnique();
            e.HasMany(r => r.Pairs)
                .WithOne(p => p.RankedProfile)
                .HasForeignKey(p => p.RankedProfileId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<RankedParameterPair>(e =>
        {
            // Ranks are unique within a profile, so replacing pairs must delete the old rows
            // before inserting new ones with the same ranks.
            e.HasIndex(p => new { p.RankedProfileId, p.Rank }).IsUnique();
        });

        modelBuilder.Entity<TranslatedProfile>(e =>
        {
            // A shadow relationship with no navigation property: deleting a profile removes its
            // translations, and their slots cascade in turn.
            e.HasOne<Profile>().WithMany().HasForeignKey(t => t.ProfileId).OnDelete(DeleteBehavior.Cascade);
            e.HasMany(t => t.Slots)
                .WithOne(s => s.TranslatedProfile)
                .HasForeignKey(s => s.TranslatedProfileId)
                .OnDelete(DeleteBehavior.Cascade);
        });
    }

    /// <summary>
    /// Returns the absolute path to the SQLite database file.
    /// </summary>
    public string GetDatabasePath()
    {
        // This assumes a connection string is set; it reads the Data Source value, which is the
        // path as given and may be relative.
        var conn = Database.GetConnectionString()!;
        var builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(conn);
        return builder.DataSource;
    }
}
