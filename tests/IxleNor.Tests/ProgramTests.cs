/*
 * Runs the program's scan command against two generated plugin bundles, then reads the results
 * back from the program's database with the same repository the session uses.
 */
using IxleNor.Data;

namespace IxleNor.Tests;

[Collection("AppEnvironment")]
public class ProgramTests
{
    [Fact]
    public async Task Scan_saves_each_scanned_plugin_with_its_parameters_in_the_database_the_session_reads()
    {
        using var temp = new TempDir();
        Bundles.Make(temp.Path, "Filter", "A1B2", 3);
        Bundles.Make(temp.Path, "Delay", "C3D4", 2);
        // The PluginFolders__0 key sets the first entry of the PluginFolders list, and turning off
        // the default folders limits the scan to the temp folder.
        TheProgram.Reset(("PluginFolders__0", temp.Path), ("UseDefaultPluginFolders", "false"));

        TheProgram.Run("scan");

        var plugins = new SqlitePluginRepository(new IxleNorDbContextFactory(TheProgram.Database));
        var saved = (await plugins.GetAllAsync()).OrderBy(p => p.Name).ToList();
        Assert.Equal(["Acme Delay", "Acme Filter"], saved.Select(p => p.VendorPrefixedName));
        // Ordered by name, saved[0] is Delay.
        Assert.Equal(("C3D4", Core.Plugins.PluginFormat.Vst3, "Fx|Filter"), (saved[0].Identifier, saved[0].Format, saved[0].Category));
        Assert.Equal(["Filter 0", "Filter 1", "Filter 2"], (await plugins.GetParametersAsync(saved[1].Id)).Select(p => p.Name).Order());
    }
}
