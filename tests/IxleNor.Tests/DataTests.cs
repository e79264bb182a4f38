/*
 * Exercises the SQLite data layer on temp files. The repositories are run against a schema made by
 * InitializeDatabase and must save and reload plugins, profiles and controller devices. A
 * separately built node database is read through raw tables to get a plugin's default profile. A
 * snapshot copy of the main database must drop auth tokens and keep everything else.
 */
using IxleNor.Core.Cloud;
using IxleNor.Core.Controllers;
using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;
using IxleNor.Data;
using IxleNor.Data.Garrotia;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Tests;

public class DataTests
{
    [Fact]
    public async Task InitializeDatabase_gives_a_database_the_repositories_use()
    {
        using var temp = new TempDatabase();
        var plugins = new SqlitePluginRepository(temp.Factory);
        // The fixture plugin has three parameters, "Param 0" to "Param 2", and its fixed vendor
        // gives the prefixed name checked below.
        await plugins.UpsertAsync(TempDatabase.Plugin("Filter", 3));

        var plugin = Assert.Single(await plugins.GetAllAsync());
        Assert.Equal("Acme Filter", plugin.VendorPrefixedName);
        Assert.Equal(3, (await plugins.GetParametersAsync(plugin.Id)).Count);
        // The second parameter, "Param 1", is what the mapping points at, so the profile read
        // below must load it through the mapping.
        var parameter = (await plugins.GetParametersAsync(plugin.Id))[1];

        var profiles = new SqliteProfileRepository(temp.Factory);
        await profiles.UpsertAsync(new Profile
        {
            PluginId = plugin.Id, Name = "Main", IsDefault = true, ProfilePages =
            [
                new ProfilePage { PageName = "P1", ParameterMappings = [new ParameterMapping { ParameterId = parameter.Id, DeviceIndex = 4 }] }
            ]
        });
        // ProfileIncludes.All is what brings each mapping's Parameter along; the name check
        // depends on it.
        var profile = await profiles.GetDefaultForPluginAsync(plugin.Id, ProfileIncludes.All);
        Assert.Equal("Param 1", profile!.ProfilePages.Single().ParameterMappings.Single().Parameter.Name);

        var devices = new SqliteControllerDeviceRepository(temp.Factory);
        await devices.SaveAsync(new ControllerDevice
        {
            ModelId = "knobs-1", Name = "Knobs 1", LayoutRows = 1, LayoutColumns = 2,
            Slots = [new ControllerSlot { Number = 20 }, new ControllerSlot { Number = 21 }]
        });
        // Both slots are stored with the device and come back when it is loaded by model id.
        Assert.Equal(2, (await devices.GetByModelIdAsync("knobs-1"))!.Slots.Count);
    }

    [Fact]
    public async Task SqliteGarrotiaSource_reads_the_default_profile_of_a_node_database()
    {
        using var temp = new TempDir();
        var connectionString = $"Data Source={temp.File("node.db")}";
        // The block closes this connection before the source opens its own on the same file.
        using (var node = new SqliteConnection(connectionString))
        {
            node.Open();
            using var command = node.CreateCommand();
            // Plugin 1 has two profiles, and only profile 6 is the default; its pages 7 and 8 have
            // page indexes 0 and 1. Drive's mapping row is inserted first, yet Cutoff is expected
            // first. Cutoff leads on page, device index and parameter id alike, so the order does
            // not come from mapping row order.
            command.CommandText = """
                CREATE TABLE Plugins (Id INTEGER PRIMARY KEY, Name TEXT, Identifier TEXT, Vendor TEXT);
                CREATE TABLE Parameters (Id INTEGER PRIMARY KEY, PluginId INT, Name TEXT, UniqueId TEXT);
                CREATE TABLE Profiles (Id INTEGER PRIMARY KEY, PluginId INT, Name TEXT, IsDefault INT);
                CREATE TABLE ProfilePages (Id INTEGER PRIMARY KEY, ProfileId INT, PageName TEXT, PageIndex INT);
                CREATE TABLE ParameterMappings (Id INTEGER PRIMARY KEY, ParameterId INT, ProfilePageId INT, DeviceIndex INT,
                    ControlType INT, ControlBehaviorType INT, Steps INT, MinValue REAL, MaxValue REAL);
                INSERT INTO Plugins VALUES (1, 'Filter', 'UID1', 'Acme');
                INSERT INTO Parameters VALUES (10, 1, 'Cutoff', '0'), (11, 1, 'Drive', '1');
                INSERT INTO Profiles VALUES (5, 1, 'Other', 0), (6, 1, 'Stock', 1);
                INSERT INTO ProfilePages VALUES (7, 6, 'Main', 0), (8, 6, 'More', 1);
                INSERT INTO ParameterMappings VALUES (1, 11, 8, 3, 0, 2, 8, 0, 1), (2, 10, 7, 0, 0, 0, 0, 0, 1);
                """;
            command.ExecuteNonQuery();
        }

        var source = new SqliteGarrotiaSource(connectionString);
        var profile = await source.GetDefaultProfileAsync("UID1");

        Assert.Equal("Stock", profile!.ProfileName);
        Assert.Equal(["Cutoff", "Drive"], profile.Mappings.Select(m => m.ParameterName));
        var drive = profile.Mappings[1];
        // Drive sits on page 8, so its page is that page's index 1 and its name is "More". Its
        // stored behaviour value 2 is expected to read back as Discrete.
        Assert.Equal((11, 1, "More", ControlBehaviorType.Discrete), (drive.ParameterId, drive.Page, drive.PageName, drive.ControlBehaviorType));
        // An identifier with no plugin row yields null rather than an exception.
        Assert.Null(await source.GetDefaultProfileAsync("UID2"));
    }

    [Fact]
    public void CreateWithoutCredentials_copies_everything_but_the_auth_tokens()
    {
        using var temp = new TempDatabase();
        // The block saves and disposes the context, so the file is complete before it is copied.
        using (var db = new IxleNorDbContext(temp.Options))
        {
            db.AuthTokens.Add(new AuthToken { UserId = "u", RefreshToken = "r" });
            db.ControllerDevices.Add(new ControllerDevice { ModelId = "m", Name = "M" });
            db.SaveChanges();
        }

        // Copies main.db to copy.db without the credentials table's rows.
        DatabaseSnapshot.CreateWithoutCredentials(temp.File("main.db"), temp.File("copy.db"));

        using var copy = new IxleNorDbContext(new DbContextOptionsBuilder<IxleNorDbContext>()
            .UseSqlite($"Data Source={temp.File("copy.db")}").Options);
        Assert.Empty(copy.AuthTokens);
        Assert.Single(copy.ControllerDevices);
        using var original = new IxleNorDbContext(temp.Options);
        // The source database still has its token, so only the copy was stripped.
        Assert.Single(original.AuthTokens);
    }
}
