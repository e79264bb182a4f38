/*
 * Runs the whole program against a MIDI controller child process and a DAW monitor, answering its
 * console prompts from the test. Each test resets the program, seeds its database with a 1×2
 * controller and a plugin, and then drives StartProgram with a session script. The script waits
 * for prompts, answers them and checks the frames the DAW side receives. The tests share the
 * process console, the environment and the program's working directory, and xUnit runs them one at
 * a time in the AppEnvironment collection.
 */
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
        // Console input and output are swapped for the test console before the program starts, and
        // put back only after it has ended.
        var console = new TestConsole();
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        Console.SetIn(console);
        Console.SetOut(console.Out);
        // The program runs on a pool thread, so the session script can block while it waits for
        // output.
        var program = Task.Run(() => TheProgram.Run());
        try
        {
            session(console);
        }
        finally
        {
            // Four null answers let any prompt still waiting return, even when the session script
            // threw, before the 30-second wait for the program to end.
            for (var i = 0; i < 4; i++) console.Answer(null);
            await program.WaitAsync(TimeSpan.FromSeconds(30));
            Console.SetIn(input);
            Console.SetOut(output);
        }
        return console;
    }

    /// <summary>
    /// The program's database, made as the program makes it, with the stand-in controller
    /// registered (1×2, CC 20 and 21) and a scanned plugin of that many parameters; their ids by index.
    /// </summary>
    static async Task<int[]> RegisterControllerAndPlugin(int parameterCount, params (string, string?)[] settings)
    {
        TheProgram.Reset(settings);
        Directory.CreateDirectory(TheProgram.WorkingDirectory);
        // The schema is set up through the program's own initializer before any repository writes
        // to it.
        using (var db = new IxleNorDbContext(TheProgram.Database)) db.InitializeDatabase();
        var factory = new IxleNorDbContextFactory(TheProgram.Database);
        await new SqliteControllerDeviceRepository(factory).SaveAsync(new ControllerDevice
        {
            ModelId = "knob-box:knob-box", Name = "Knob Box", LayoutRows = 1, LayoutColumns = 2,
            Slots = [new() { Channel = 1, Number = 20, Row = 0, Column = 0 }, new() { Channel = 1, Number = 21, Row = 0, Column = 1 }]
        });
        var plugins = new SqlitePluginRepository(factory);
        await plugins.UpsertAsync(TempDatabase.Plugin("Filter", parameterCount));
        return (await plugins.GetParametersAsync(1)).OrderBy(p => p.Index).Select(p => p.Id).ToArray();
    }

    /// <summary>Once the prompt is shown, answers with the index of the one listed line that matches.</summary>
    static void Choose(TestConsole console, string prompt, Func<string, bool> option)
    {
        // Waits until a line starting with the prompt is printed and takes the listing seen so
        // far.
        var listing = console.Output.WaitFor(lines => lines.Any(l => l.StartsWith(prompt)));
        // Single throws unless exactly one listed line matches; the number inside that line's
        // square brackets is sent as the answer.
        console.Answer(Regex.Match(listing.Single(option), @"\[(\d+)\]").Groups[1].Value);
    }

    /// <summary>Answers the device prompt with the stand-in controller, the plugin prompt with the first.</summary>
    static void ChooseControllerAndPlugin(TestConsole console)
    {
        // The controller is picked by its listed name rather than by its position.
        Choose(console, "\nSelect device", l => l.Contains("Knob Box:Knob Box"));
        console.Answer("0");
    }

    [Fact]
    public async Task Knob_turns_on_the_controller_reach_the_daw_as_parameter_frames_of_the_chosen_profile()
    {
        var ids = await RegisterControllerAndPlugin(3);
        // The profile maps device index 0 to the parameter with index 2 and device index 1 to the
        // one with index 0.
        await new SqliteProfileRepository(new IxleNorDbContextFactory(TheProgram.Database)).UpsertAsync(new Profile
        {
            PluginId = 1, Name = "Stock", ProfileType = ProfileType.Garrotia,
            ProfilePages = [new() { ParameterMappings = [
                new ParameterMapping { ParameterId = ids[2], DeviceIndex = 0, ControlType = ControlType.Knob },
                new ParameterMapping { ParameterId = ids[0], DeviceIndex = 1, ControlType = ControlType.Knob }] }]
        });
        // The controller child is named Knob Box and prints "ready" once it can be used.
        using var controller = new Child(Child.RepoFile("stubs/midi/build/controller"), "Knob Box");
        controller.Output.WaitFor(lines => lines.Contains("ready"));

        await StartProgram(console =>
        {
            console.Output.WaitFor(lines => lines.Any(l => l.StartsWith("\nSelect device")));
            // The monitor is opened before the choices are answered, and the first frame it then
            // sees is the first one asserted.
            using var daw = new DawMonitor();
            ChooseControllerAndPlugin(console);
            console.Output.WaitFor(lines => lines.Contains("Press Enter to stop."));

            controller.Send("0 20 64");
            controller.Send("0 21 127");

            // The last two fields are the parameter index and the value: 64/127 = 0.503937 for
            // parameter 2, and 127/127 = 1 for parameter 0.
            Assert.Equal([(0x25, "1"), (0x30, "0|0|2|0.503937"), (0x30, "0|0|0|1")], daw.WaitForFrames(3));
        });
    }

    [Fact]
    public async Task A_profile_whose_pages_map_nothing_still_starts_the_session()
    {
        await RegisterControllerAndPlugin(3);
        // Its only page has a name and no mappings.
        await new SqliteProfileRepository(new IxleNorDbContextFactory(TheProgram.Database)).UpsertAsync(new Profile
        {
            PluginId = 1, Name = "Stock", ProfileType = ProfileType.Garrotia, ProfilePages = [new() { PageName = "Empty" }]
        });
        using var controller = new Child(Child.RepoFile("stubs/midi/build/controller"), "Knob Box");
        controller.Output.WaitFor(lines => lines.Contains("ready"));

        await StartProgram(console =>
        {
            ChooseControllerAndPlugin(console);
            // Reaching the stop prompt shows that the session started.
            console.Output.WaitFor(lines => lines.Contains("Press Enter to stop."));
        });
    }

    [Fact]
    public async Task The_ai_option_maps_the_parameters_the_model_chose_repeated_on_spare_knobs_and_is_offered_cached_next_time()
    {
        // The model server is started on port 0 and prints a line ending with the port it got.
        using var model = new Child(Child.RepoFile("stubs/openai/server.py"), "0");
        string port = model.Output.WaitFor(lines => lines.Count > 0)[0].Split(' ')[^1];
        // One parameter for two knobs, with the API key and endpoint pointing the program at the
        // local model server.
        var ids = await RegisterControllerAndPlugin(1, ("OpenAiApiKey", "test-key"), ("OpenAiEndpoint", $"http://127.0.0.1:{port}/v1"));
        using var controller = new Child(Child.RepoFile("stubs/midi/build/controller"), "Knob Box");
        controller.Output.WaitFor(lines => lines.Contains("ready"));

        void ChooseAi(TestConsole console, string label)
        {
            ChooseControllerAndPlugin(console);
            Choose(console, "\nSelect profile type", l => l.EndsWith(label));
            console.Output.WaitFor(lines => lines.Contains("Press Enter to stop."));
        }

        // The first run's option has no cached tag; its result is saved as an AI profile.
        await StartProgram(console => ChooseAi(console, "AI-mapped (1×2)"));
        var profile = (await new SqliteProfileRepository(new IxleNorDbContextFactory(TheProgram.Database))
            .GetProfilesForPlugin(1)).Single(p => p.ProfileType == ProfileType.Ai);
        // Reloaded by id with its mappings included; the list from GetProfilesForPlugin only
        // serves to find the id.
        profile = (await new SqliteProfileRepository(new IxleNorDbContextFactory(TheProgram.Database))
            .GetByIdAsync(profile.Id, ProfileIncludes.ParameterMappings))!;
        Assert.Equal("Acme Filter (1×2)", profile.Name);
        var page = Assert.Single(profile.ProfilePages);
        Assert.Equal("Main", page.PageName);
        // The single parameter fills both device indexes.
        Assert.Equal([ids[0], ids[0]], page.ParameterMappings.OrderBy(m => m.DeviceIndex).Select(m => m.ParameterId));

        // A second run finds the saved mapping and lists the option as cached.
        await StartProgram(console => ChooseAi(console, "AI-mapped (1×2) [cached]"));
    }

    [Fact]
    public async Task A_ranked_profile_in_the_cloud_is_offered_and_runs_the_session()
    {
        // Starts the cloud server script and stores a ranked profile under the plugin identifier
        // that RegisterControllerAndPlugin then registers.
        var (cloud, url) = CloudTests.Start("stubs/cloud/server.py");
        using var _ = cloud;
        await new IxleNor.Runtime.Cloud.IxleNorCloudClient(url, null!, new HttpClient()).UpsertAsync(CloudTests.Made(TempDatabase.Plugin("Filter", 0).Identifier));
        // CloudBaseUrl points the program at that server.
        await RegisterControllerAndPlugin(3, ("CloudBaseUrl", url));
        using var controller = new Child(Child.RepoFile("stubs/midi/build/controller"), "Knob Box");
        controller.Output.WaitFor(lines => lines.Contains("ready"));

        await StartProgram(console =>
        {
            ChooseControllerAndPlugin(console);
            // The ranked profile is listed with its two pairs, and once running the session
            // reports two parameters.
            Choose(console, "\nSelect profile type", l => l.Contains("Cloud (ranked)  [2 pairs]"));
            console.Output.WaitFor(lines => lines.Any(l => l.Contains("Cloud ranked  (2 params)")));
        });
    }

    [Fact]
    public async Task The_daw_connection_sends_undo_and_redo_frames()
    {
        // Uses the DAW connection directly, with no program running.
        using var connection = new CubaseDawService();
        using var daw = new DawMonitor();

        await connection.SendUndoAsync();
        await connection.SendRedoAsync();

        // The same first frame as in the knob session, then one frame each for undo and redo, both
        // with empty payloads.
        Assert.Equal([(0x25, "1"), (0x1C, ""), (0x1D, "")], daw.WaitForFrames(3));
    }

    [Fact]
    public async Task A_bad_answer_ends_the_session_with_invalid_selection()
    {
        TheProgram.Reset();

        var console = await StartProgram(console =>
        {
            console.Output.WaitFor(lines => lines.Any(l => l.StartsWith("\nSelect device")));
            // An answer that is not a listed number ends the program.
            console.Answer("x");
        });

        // A predicate that is always true makes WaitFor return the output as it stands.
        Assert.Contains("Invalid selection.", console.Output.WaitFor(_ => true));
    }
}
