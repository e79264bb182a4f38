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

/// <summary>VST3 bundles as the scanner stand-in reads them: moduleinfo.json and the maker's parameter list.</summary>
public static class Bundles
{
    public static string Make(string folder, string name, string cid, int parameterCount, string version = "1.0.0")
    {
        string bundle = System.IO.Path.Combine(folder, $"{name}.vst3");
        string resources = Directory.CreateDirectory(System.IO.Path.Combine(bundle, "Contents", "Resources")).FullName;
        System.IO.File.WriteAllText(System.IO.Path.Combine(resources, "moduleinfo.json"), $$"""
            {"Name": "{{name}}", "Version": "{{version}}", "Factory Info": {"Vendor": "Acme"},
             "Classes": [{"CID": "{{cid}}", "Category": "Audio Module Class", "Name": "{{name}}", "Sub Categories": ["Fx", "Filter"]}]}
            """);
        System.IO.File.WriteAllText(System.IO.Path.Combine(resources, "parameters.json"), System.Text.Json.JsonSerializer.Serialize(
            Enumerable.Range(0, parameterCount).Select(i => new { Index = i, Name = $"{name} {i}", Steps = 0, Automatable = true })));
        return bundle;
    }
}
