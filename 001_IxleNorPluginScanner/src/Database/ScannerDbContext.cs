/*
 * Entity Framework Core context holding a single table of plugin scan jobs keyed by Id, created
 * per call through the service's factory.
 */
using Microsoft.EntityFrameworkCore;
using IxleNor.Core.Scanner;

namespace IxleNor.PluginScanner.Database;

public class ScannerDbContext(DbContextOptions<ScannerDbContext> options) : DbContext(options)
{
    public DbSet<PluginScanJob> PluginScanJobs { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<PluginScanJob>()
            .HasKey(p => p.Id);
    }
}
