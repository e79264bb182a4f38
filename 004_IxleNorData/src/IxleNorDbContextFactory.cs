using Microsoft.EntityFrameworkCore;

namespace IxleNor.Data;

/// <summary>
/// Each call builds a new context from the same options, so contexts are never shared.
/// Each call returns a new context that the caller owns and must dispose.
/// </summary>
public sealed class IxleNorDbContextFactory(DbContextOptions<IxleNorDbContext> options)
    : IDbContextFactory<IxleNorDbContext>
{
    public IxleNorDbContext CreateDbContext() => new(options);
}
