using Microsoft.EntityFrameworkCore;
using IxleNor.Data.NodeEditor;

namespace IxleNor.Data;

/// <summary>
/// Each call returns a new context that the caller owns and must dispose.
/// </summary>
public sealed class IxleNorDbContextFactory(DbContextOptions<IxleNorDbContext> options)
    : IDbContextFactory<IxleNorDbContext>
{
    public IxleNorDbContext CreateDbContext() => new IxleNorDbContext(options);
}
