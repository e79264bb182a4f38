/*
 * Provides fixtures shared by the tests: temp folders and databases removed on dispose, builders
 * for sample plugins and plug-in bundles, and a way to run the program's entry point in this
 * process. Settings for that run are read from environment variables. Lines is the common waiting
 * primitive: Child, DawMonitor and TestConsole append output to it. Tests block in WaitFor until a
 * predicate over the lines holds, or until a timeout throws with every line seen so far. Child
 * runs external processes and DawMonitor runs a JACK MIDI dump, parsing SysEx frames from its
 * output.
 */
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Data;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Tests;

/// <summary>A temp folder, removed with the fixture.</summary>
public class TempDir : IDisposable
{
    /// <summary>
    /// Each instance gets its own uniquely named temp directory.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("ixlenor-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public virtual void Dispose()
    {
        // Pooled SQLite connections can keep database files open, so pools are cleared before the
        // recursive delete.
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
        // The context exists only to create the schema. The factory gets the same options, so
        // repositories open the same file.
        using (var db = new IxleNorDbContext(Options)) db.InitializeDatabase();
        Factory = new IxleNorDbContextFactory(Options);
    }

    public DbContextOptions<IxleNorDbContext> Options { get; }
    public IxleNorDbContextFactory Factory { get; }

    /// <summary>
    /// An empty identifier defaults to the upper-cased name, so "Filter" gets "FILTER". Parameter i
    /// gets index i, unique id "i" and name "Param i".
    /// </summary>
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
    /// <summary>
    /// Writes the folder layout Contents/Resources with a module description and a parameter list,
    /// and returns the bundle path. Parameter i is named after the bundle, for example "Synth 2".
    /// </summary>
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

/// <summary>
/// The program's own start run in this process, in a working directory emptied first; its settings
/// come from the environment, as the program reads them.
/// </summary>
public static class TheProgram
{
    /// <summary>
    /// The working directory lives under the test binaries folder, so each build output has its
    /// own.
    /// </summary>
    public static string WorkingDirectory { get; } = System.IO.Path.Combine(AppContext.BaseDirectory, "data", "Tallavik", "Tallavik");

    public static DbContextOptions<IxleNorDbContext> Database => new DbContextOptionsBuilder<IxleNorDbContext>()
        .UseSqlite($"Data Source={System.IO.Path.Combine(WorkingDirectory, "tallavik.db")}").Options;

    /// <summary>
    /// These are the only variables Reset clears.
    /// </summary>
    private static readonly string[] Settings =
        ["PluginFolders__0", "UseDefaultPluginFolders", "GarrotiaDatabasePath", "OpenAiApiKey", "OpenAiEndpoint", "CloudBaseUrl", "IXLENOR_DRIVE_ROOT"];

    /// <summary>Empties the working directory; of the settings only those given are set.</summary>
    public static void Reset(params (string Name, string? Value)[] settings)
    {
        // Pools are cleared first so that no open database file blocks deleting the folder.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        if (Directory.Exists(WorkingDirectory)) Directory.Delete(WorkingDirectory, recursive: true);
        // Every known setting is unset first, so values from an earlier test can't leak into this
        // run.
        foreach (string name in Settings) Environment.SetEnvironmentVariable(name, null);
        foreach (var (name, value) in settings) Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>
    /// Looks up the entry point of the assembly that holds SessionRunner and calls it in this
    /// process. Its one parameter is the whole argument array, hence the array wrapped in another
    /// array.
    /// </summary>
    public static void Run(params string[] args) =>
        typeof(IxleNor.Runtime.Controllers.SessionRunner).Assembly.EntryPoint!.Invoke(null, [args]);
}

/// <summary>Lines of output, kept for waiting on.</summary>
public sealed class Lines
{
    private readonly List<string> _lines = [];

    public void Add(string line)
    {
        // PulseAll wakes every waiter so each can check its own predicate against the new line.
        lock (_lines) { _lines.Add(line); Monitor.PulseAll(_lines); }
    }

    /// <summary>
    /// The deadline is fixed once. Each wait gets only the time left, so many early wakeups can't
    /// stretch the total beyond the given seconds.
    /// </summary>
    public List<string> WaitFor(Func<List<string>, bool> done, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        lock (_lines)
        {
            // When a wait times out without a pulse, the TimeoutException carries all lines seen
            // so far.
            while (!done(_lines))
                if (!Monitor.Wait(_lines, TimeSpan.FromMilliseconds(Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds))))
                    throw new TimeoutException(string.Join('\n', _lines));
            // A copy is returned, so lines added later don't change what the caller holds.
            return _lines.ToList();
        }
    }
}

/// <summary>A process of a stand-in, its standard output kept as <see cref="Lines"/>.</summary>
public sealed class Child : IDisposable
{
    private readonly System.Diagnostics.Process _process;

    public Child(string file, params string[] args)
    {
        // Input is redirected so Send can write to the child. Output is redirected so it can be
        // read line by line without blocking.
        var start = new System.Diagnostics.ProcessStartInfo(file, args) { RedirectStandardInput = true, RedirectStandardOutput = true };
        _process = System.Diagnostics.Process.Start(start)!;
        // The handler is attached before reading starts, so no early line is missed. A null line
        // marks the end of the stream and is skipped.
        _process.OutputDataReceived += (_, e) => { if (e.Data is not null) Output.Add(e.Data); };
        _process.BeginOutputReadLine();
    }

    public static string RepoFile(string relative)
    {
        // Walks up from the binaries folder until the solution file is found, and treats that
        // folder as the repository root.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "IxleNor.slnx"))) dir = dir.Parent!;
        return System.IO.Path.Combine(dir.FullName, relative);
    }

    public Lines Output { get; } = new();

    /// <summary>
    /// Flushing makes the child see the line at once instead of when a buffer fills.
    /// </summary>
    public void Send(string line) { _process.StandardInput.WriteLine(line); _process.StandardInput.Flush(); }

    public void Dispose()
    {
        // A child that is still running is killed, and waiting for the exit before Dispose lets
        // the process end fully.
        if (!_process.HasExited) _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}

/// <summary>
/// The DAW stand-in: jack_midi_dump connected to the DAW connection's port, its SysEx frames read
/// back as header and text.
/// </summary>
public sealed class DawMonitor : IDisposable
{
    /// <summary>
    /// The dump runs as a JACK client named ixlenor-daw, which the constructor connects to.
    /// </summary>
    private readonly Child _dump = new("jack_midi_dump", "ixlenor-daw");

    /// <summary>Connects as soon as both ports exist, within ten seconds.</summary>
    public DawMonitor()
    {
        // Attempt 0 through 50 make 51 tries with 200 ms sleeps between them, about ten seconds in
        // all before giving up.
        for (var attempt = 0; ; attempt++)
        {
            // Wires the virtual output that the DAW connection opens to the dump client's input.
            // This fails until both ports exist, hence the retries.
            using var connect = System.Diagnostics.Process.Start("jack_connect", ["RtMidi Output Client:Tallavik", "ixlenor-daw:input"]);
            connect.WaitForExit();
            if (connect.ExitCode == 0) return;
            if (attempt == 50) throw new TimeoutException("jack_connect to the DAW monitor failed");
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// The frames are parsed once to test the count and again from the returned snapshot, so the
    /// result holds at least count frames.
    /// </summary>
    public List<(byte Header, string Text)> WaitForFrames(int count) =>
        Frames(_dump.Output.WaitFor(lines => Frames(lines).Count >= count));

    /// <summary>
    /// Each line is cut after its first colon and split into hex bytes, and only runs that start
    /// with f0 and end with f7 are kept. Byte 1 becomes the header and the bytes between it and f7
    /// become ASCII text, so "f0 30 31 f7" gives (0x30, "1").
    /// </summary>
    private static List<(byte Header, string Text)> Frames(List<string> lines) => lines
        .Select(line => line[(line.IndexOf(':') + 1)..].Split(' ', StringSplitOptions.RemoveEmptyEntries))
        .Where(hex => hex is ["f0", .., "f7"])
        .Select(hex => hex.Select(h => Convert.ToByte(h, 16)).ToArray())
        .Select(frame => (frame[1], System.Text.Encoding.ASCII.GetString(frame[2..^1])))
        .ToList();

    public void Dispose() => _dump.Dispose();
}

/// <summary>The console the program talks to: answers handed in one at a time, what it writes kept as <see cref="Lines"/>.</summary>
public sealed class TestConsole : TextReader
{
    /// <summary>
    /// ReadLine blocks until an answer is handed in, and a null answer comes back as null, the
    /// end-of-input signal of a TextReader.
    /// </summary>
    private readonly System.Collections.Concurrent.BlockingCollection<string?> _answers = new();

    /// <summary>
    /// Everything the program writes to Out ends up in Output.
    /// </summary>
    public TestConsole() => Out = new Writer(Output);

    public Lines Output { get; } = new();
    public TextWriter Out { get; }

    public void Answer(string? line) => _answers.Add(line);

    public override string? ReadLine() => _answers.Take();

    private sealed class Writer(Lines output) : TextWriter
    {
        public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
        /// <summary>
        /// Each Write call adds its own entry, and a single char is an entry by itself. Output
        /// therefore holds fragments of what was printed, not whole lines.
        /// </summary>
        public override void Write(char value) => output.Add(value.ToString());
        public override void Write(string? value) { if (value is not null) output.Add(value); }
    }
}
