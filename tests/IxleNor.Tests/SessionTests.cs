using System.Text.RegularExpressions;
using IxleNor.Core.Controllers;
using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;
using IxleNor.Data;
using IxleNor.Runtime.Daw;

namespace IxleNor.Tests;

/// <summary>Needs jackd running and the rtmidi shim first on LD_LIBRARY_PATH, as .ci/run sets them up.</summary>
[Collection("AppEnvironment")]
public class SessionTests
{
    /// <summary>Runs the program on the test console; its prompts still waiting at the end get no answer.</summary>
    static async Task<TestConsole> StartProgram(Action<TestConsole> session)
    {
        var console = new TestConsole();
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        Console.SetIn(console);
        Console.SetOut(console.Out);
        var program = Task.Run(() => TheProgram.Run());
        try
        {
            session(console);
        }
        finally
        {
            for (var i = 0; i < 4; i++) console.Answer(null);
            await program.WaitAsync(TimeSpan.FromSeconds(30));
            Console.SetIn(input);
            Console.SetOut(output);
        }
        return console;
    }

    [Fact]
    public async Task Knob_turns_on_the_controller_reach_the_daw_as_parameter_frames_of_the_chosen_profile()
    {
        TheProgram.Reset(("GarrotiaDatabasePath", null));
        Directory.CreateDirectory(TheProgram.WorkingDirectory);
        using (var db = new IxleNorDbContext(TheProgram.Database)) db.InitializeDatabase();
        var factory = new IxleNorDbContextFactory(TheProgram.Database);
        await new SqliteControllerDeviceRepository(factory).SaveAsync(new ControllerDevice
        {
            ModelId = "knob-box:knob-box", Name = "Knob Box", LayoutRows = 1, LayoutColumns = 2,
            Slots = [new() { Channel = 1, Number = 20, Row = 0, Column = 0 }, new() { Channel = 1, Number = 21, Row = 0, Column = 1 }]
        });
        var plugins = new SqlitePluginRepository(factory);
        await plugins.UpsertAsync(TempDatabase.Plugin("Filter", 3));
        var ids = (await plugins.GetParametersAsync(1)).OrderBy(p => p.Index).Select(p => p.Id).ToArray();
        await new SqliteProfileRepository(factory).UpsertAsync(new Profile
        {
            PluginId = 1, Name = "Stock", ProfileType = ProfileType.Garrotia,
            ProfilePages = [new() { ParameterMappings = [
                new ParameterMapping { ParameterId = ids[2], DeviceIndex = 0, ControlType = ControlType.Knob },
                new ParameterMapping { ParameterId = ids[0], DeviceIndex = 1, ControlType = ControlType.Knob }] }]
        });
        using var controller = new Child(Child.RepoFile("stubs/midi/build/controller"), "Knob Box");
        controller.Output.WaitFor(lines => lines.Contains("ready"));

        await StartProgram(console =>
        {
            var listing = console.Output.WaitFor(lines => lines.Any(l => l.StartsWith("\nSelect device")));
            using var daw = new DawMonitor();
            console.Answer(Regex.Match(listing.Single(l => l.Contains("Knob Box:Knob Box")), @"\[(\d+)\]").Groups[1].Value);
            console.Answer("0");
            console.Output.WaitFor(lines => lines.Contains("Press Enter to stop."));

            controller.Send("0 20 64");
            controller.Send("0 21 127");

            Assert.Equal([(0x25, "1"), (0x30, "0|0|2|0.503937"), (0x30, "0|0|0|1")], daw.WaitForFrames(3));
        });
    }

    [Fact]
    public async Task The_daw_connection_sends_undo_and_redo_frames()
    {
        using var connection = new CubaseDawService();
        using var daw = new DawMonitor();

        await connection.SendUndoAsync();
        await connection.SendRedoAsync();

        Assert.Equal([(0x25, "1"), (0x1C, ""), (0x1D, "")], daw.WaitForFrames(3));
    }

    [Fact]
    public async Task A_bad_answer_ends_the_session_with_invalid_selection()
    {
        TheProgram.Reset(("GarrotiaDatabasePath", null));

        var console = await StartProgram(console =>
        {
            console.Output.WaitFor(lines => lines.Any(l => l.StartsWith("\nSelect device")));
            console.Answer("x");
        });

        Assert.Contains("Invalid selection.", console.Output.WaitFor(_ => true));
    }
}
