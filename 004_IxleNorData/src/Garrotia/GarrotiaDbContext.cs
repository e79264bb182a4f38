/*
 * Entity classes and an EF Core context describe five tables: plugins, their parameters and
 * profiles, the pages of each profile, and the mappings that tie a parameter to a profile page.
 * Each mapping carries a device index, control kinds, a step count and a value range. Tables are
 * linked only by plain integer id columns, with no navigation properties, so every join has to be
 * written in the query. Keys come from EF Core's convention of treating the Id property as the
 * primary key.
 */
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Data.Garrotia;

internal class NodePlugin
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Identifier { get; set; } = "";
    public string? Vendor { get; set; }
}

internal class NodeParameter
{
    public int Id { get; set; }
    public int PluginId { get; set; }
    public string Name { get; set; } = "";
    public string? UniqueId { get; set; }
}

internal class NodeProfile
{
    public int Id { get; set; }
    public int PluginId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// The reader takes the first profile of a plugin that has this flag set.
    /// </summary>
    public bool IsDefault { get; set; }
}

internal class NodeProfilePage
{
    public int Id { get; set; }
    public int ProfileId { get; set; }
    public string PageName { get; set; } = "";
    public int PageIndex { get; set; }
}

internal class NodeParameterMapping
{
    public int Id { get; set; }
    public int ParameterId { get; set; }
    public int ProfilePageId { get; set; }
    /// <summary>
    /// Mappings are returned sorted by this value.
    /// </summary>
    public int DeviceIndex { get; set; }
    /// <summary>
    /// Both control columns hold integers that the reader casts straight to enums, so the stored
    /// numbers must match those enums' values.
    /// </summary>
    public int ControlType { get; set; }
    public int ControlBehaviorType { get; set; }
    public int Steps { get; set; }
    public float MinValue { get; set; }
    public float MaxValue { get; set; }
}

internal class GarrotiaDbContext : DbContext
{
    public DbSet<NodePlugin> Plugins { get; set; }
    public DbSet<NodeParameter> Parameters { get; set; }
    public DbSet<NodeProfile> Profiles { get; set; }
    public DbSet<NodeProfilePage> ProfilePages { get; set; }
    public DbSet<NodeParameterMapping> ParameterMappings { get; set; }

    public GarrotiaDbContext(DbContextOptions<GarrotiaDbContext> options) : base(options) { }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Table names are set here explicitly instead of being left to convention.
        modelBuilder.Entity<NodePlugin>().ToTable("Plugins");
        modelBuilder.Entity<NodeParameter>().ToTable("Parameters");
        modelBuilder.Entity<NodeProfile>().ToTable("Profiles");
        modelBuilder.Entity<NodeProfilePage>().ToTable("ProfilePages");
        modelBuilder.Entity<NodeParameterMapping>().ToTable("ParameterMappings");
    }
}
