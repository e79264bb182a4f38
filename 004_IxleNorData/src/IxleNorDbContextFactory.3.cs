using Microsoft.EntityFrameworkCore;

namespace IxleNor.Data;

/// <summary>
/// Each call returns a new context sharing one options instance; callers own and dispose it.
/// </summary>
public sealed class IxleNorDbContextFactory : IDbContextFactory<IxleNorDbContext>
{
    private readonly DbContextOptions<IxleNorDbContext> _options;

    public IxleNorDbContextFactory(DbContextOptions<IxleNorDbContext> options)
=> _options = options;
    public IxleNorDbContext CreateDbContext() => new(_options);
}
