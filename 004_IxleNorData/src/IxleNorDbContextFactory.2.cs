using Microsoft.EntityFrameworkCore;

namespace IxleNor.Data;

/// <summary>
/// Each call builds a new context from the same options, so contexts are never shared.
/// </summary>
public sealed class IxleNorDbContextFactory(DbContextOptions<IxleNorDbContext> options)
    : IDbContextFactory<IxleNorDbContext>
{
    public IxleNorDbContext CreateDbContext() => new(options);
}
