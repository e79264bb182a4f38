using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Data;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Tests;

/// <summary>A temp folder, removed with the fixture.</summary>
public class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("ixlenor-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public virtual void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Path, recursive: true);
    }
}

/// <summary>A main database on a temp file, created by InitializeDatabase as the program does.</summary>
public class TempDatabase : TempDir
{
    public TempDatabase()
    {
        Options = new DbContextOptionsBuilder<IxleNorDbContext>()
            .UseSqlite($"Data Source={File("main.db")}").Options;
        using (var db = new IxleNorDbContext(Options)) db.InitializeDatabase();
        Factory = new IxleNorDbContextFactory(Options);
    }

    public DbContextOptions<IxleNorDbContext> Options { get; }
    public IxleNorDbContextFactory Factory { get; }

    public static Plugin Plugin(string name, int parameterCount, string identifier = "") => new()
    {
        Name = name, Vendor = "Acme", Version = "1.0.0", Category = "Fx", Format = PluginFormat.Vst3,
        Identifier = identifier == "" ? name.ToUpperInvariant() : identifier, Path = $"/plugins/{name}.vst3",
        Profiles = [],
        Parameters = Enumerable.Range(0, parameterCount).Select(i => new Parameter
        {
            Index = i, UniqueId = $"{i}", Name = $"Param {i}", Orientation = "", Unit = "",
            DefaultValue = "0", ValueStrings = [], Automatable = true
        }).ToList()
    };
}
