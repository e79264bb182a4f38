/*
 * Checks single steps of the profile mapping pipeline on a hand-built ProfileMappingContext:
 * parameter filtering, slot validation ahead of profile building, and loading of prompt files from
 * a local folder and from a drive folder.
 */
using System.Security.Cryptography;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Runtime.Drive;
using IxleNor.Runtime.Mapping;
using IxleNor.Runtime.Mapping.Steps;

namespace IxleNor.Tests;

[Collection("AppEnvironment")]
public class MappingTests
{
    /// <summary>
    /// Both the full and the mappable lists start as the same array; rows and cols set the grid the
    /// slots must fill.
    /// </summary>
    static ProfileMappingContext Context(int rows, int cols, params Parameter[] parameters) => new()
    {
        Plugin = new Plugin { Name = "Filter", Vendor = "Acme", Format = PluginFormat.Vst3 },
        AllParameters = parameters, MappableParameters = parameters, Rows = rows, Cols = cols
    };

    [Fact]
    public async Task FilterParametersStep_drops_bypass_boolean_and_meta_parameters()
    {
        var context = Context(1, 1,
            new Parameter { Index = 0, Bypass = true }, new Parameter { Index = 1, Boolean = true },
            new Parameter { Index = 2, MetaParameter = true }, new Parameter { Index = 3 });

        // Only index 3 has none of the three flags, so it alone survives.
        await new FilterParametersStep().ExecuteAsync(context, default);
        Assert.Equal([3], context.MappableParameters.Select(p => p.Index));

        // When every parameter is filtered out, the step sets a failure reason.
        context = Context(1, 1, new Parameter { Bypass = true });
        await new FilterParametersStep().ExecuteAsync(context, default);
        Assert.NotNull(context.FailureReason);
    }

    [Fact]
    public async Task ValidateMappingStep_rejects_a_wrong_length_or_an_unknown_index_and_nothing_is_saved()
    {
        // With a 1×2 grid, [0] is one slot short and [0, 7] names an index no parameter has; in
        // both cases the build step leaves Result null.
        foreach (int[] slots in new[] { new[] { 0 }, [0, 7] })
        {
            var context = Context(1, 2, new Parameter { Index = 0 }, new Parameter { Index = 1 });
            context.SlotAssignment = slots;
            var pipeline = new ProfileMappingPipeline([new ValidateMappingStep(), new BuildProfileStep()]);

            await pipeline.RunAsync(context, default);

            Assert.NotNull(context.FailureReason);
            Assert.False(context.IsValid);
            Assert.Null(context.Result);
        }
    }

    [Fact]
    public async Task DownloadPromptFilesStep_prefers_the_local_prompts_folder_and_fetches_what_is_missing_from_drive()
    {
        using var drive = new TempDir();
        Directory.CreateDirectory(drive.File("main"));
        File.WriteAllText(drive.File("main/IxleNor Global Mapping Rules.txt"), "drive rules");
        File.WriteAllText(drive.File("main/Parameter Naming Conventions.txt"), "drive names");
        string prompts = Path.Combine(TheProgram.WorkingDirectory, "prompts");
        // Points the drive root at the temp folder, so the service reads the "main" folder from
        // there.
        TheProgram.Reset(("IXLENOR_DRIVE_ROOT", drive.Path));
        Directory.CreateDirectory(prompts);
        File.WriteAllText(Path.Combine(prompts, "IxleNor Global Mapping Rules.txt"), "local rules");
        // A key generated for the test is handed to GoogleDriveService.Create as PKCS#8 PEM.
        using var key = RSA.Create(2048);
        var context = Context(1, 1);

        await new DownloadPromptFilesStep(GoogleDriveService.Create("key-id", key.ExportPkcs8PrivateKeyPem()), "main", "plugins")
            .ExecuteAsync(context, default);

        // The local rules file wins over the drive copy, the naming file is taken from the drive,
        // and with no plugin rules anywhere PluginRules stays null.
        Assert.Equal(("local rules", "drive names", null), (context.GlobalMappingRules, context.NamingConventions, context.PluginRules));
        // The fetched file is also written into the local prompts folder.
        Assert.Equal("drive names", File.ReadAllText(Path.Combine(prompts, "Parameter Naming Conventions.txt")));
    }
}
