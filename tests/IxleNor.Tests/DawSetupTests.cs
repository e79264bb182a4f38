/*
 * Installs DAW-side scripts and plug-in configuration files into a temporary home folder. HOME
 * points at a fresh temp dir for each test and is restored afterwards. The xUnit collection keeps
 * these tests from running alongside others that also change the process environment. The tests
 * cover controller scripts written once and left alone on reinstall, and a control-surface cache
 * rewritten without this app's entries. They also cover a plug-in configuration file written and
 * read back, a preset file that needs consent when it isn't this app's, and an install check by
 * binary presence.
 */
using System.Buffers.Binary;
using System.Text;
using IxleNor.Core.Plugins;
using IxleNor.Runtime.Daw;
using IxleNor.Runtime.Plugins;
using IxleNor.Runtime.Plugins.Omnisphere;

namespace IxleNor.Tests;

/// <summary>The DAW scripts and plugin setup files, written under a temp HOME.</summary>
[Collection("AppEnvironment")]
public sealed class DawSetupTests : IDisposable
{
    private readonly TempDir _home = new();
    /// <summary>
    /// Field initialisers run before the constructor body, so this captures the real HOME before it
    /// is replaced.
    /// </summary>
    private readonly string? _realHome = Environment.GetEnvironmentVariable("HOME");

    public DawSetupTests() => Environment.SetEnvironmentVariable("HOME", _home.Path);

    public void Dispose()
    {
        // Setting null removes the variable again if there was none to begin with.
        Environment.SetEnvironmentVariable("HOME", _realHome);
        _home.Dispose();
    }

    /// <summary>Documents under HOME, where DocumentsFolder finds it on Linux.</summary>
    private string Documents => _home.File("Documents");

    /// <summary>Installs twice: the script is written once and left as it is the second time.</summary>
    private static string InstallTwice(IDocumentsScriptInstaller installer, string script, List<string> log)
    {
        Assert.True(installer.EnsureInstalled(log.Add));
        // The script gets an old timestamp between the two installs. If the second install rewrote
        // the file, the assertion below would see a new time.
        File.SetLastWriteTimeUtc(script, new DateTime(2001, 1, 1));
        Assert.True(installer.EnsureInstalled(log.Add));
        Assert.Equal(new DateTime(2001, 1, 1), File.GetLastWriteTimeUtc(script));
        Assert.False(installer.IsRefused);
        // The first line is returned because it carries the script's version.
        return File.ReadAllLines(script)[0];
    }

    [Fact]
    public void The_cubase_driver_goes_into_each_present_steinberg_daw_once_and_replaces_the_legacy_one()
    {
        string local = Path.Combine(Documents, "Steinberg", "Cubase", "MIDI Remote", "Driver Scripts", "Local");
        // A legacy driver is planted so the test can see the install remove it.
        Directory.CreateDirectory(Path.Combine(local, "Tallavik", "Garrotia"));
        File.WriteAllText(Path.Combine(local, "Tallavik", "Garrotia", "Tallavik_Garrotia.js"), "old");
        List<string> log = [];

        string firstLine = InstallTwice(new CubaseRemoteInstaller(), Path.Combine(local, "Tallavik", "Tallavik", "Tallavik_Tallavik.js"), log);

        Assert.Equal("// Version: 1.0.0", firstLine);
        Assert.False(Directory.Exists(Path.Combine(local, "Tallavik", "Garrotia")));
        // The other DAW's folder was never created, so the installer logs a skip for it instead of
        // failing.
        Assert.Contains("Nuendo not found — skipping", log);
    }

    [Fact]
    public void The_bitwig_script_goes_into_its_controller_scripts_once()
    {
        // Only the DAW's base folder exists, and the installer creates the rest of the script
        // path.
        string bitwig = Directory.CreateDirectory(Path.Combine(Documents, "Bitwig Studio")).FullName;

        string firstLine = InstallTwice(new BitwigScriptInstaller(), Path.Combine(bitwig, "Controller Scripts", "Tallavik", "Tallavik.control.js"), []);

        Assert.Equal("var SCRIPT_VERSION = \"1.0.0\";", firstLine);
        // The version embedded in the app matches the one in the installed script's first line.
        Assert.Equal("1.0.0", BitwigScriptInstaller.GetEmbeddedVersion());
    }

    /// <summary>
    /// Builds a minimal cache file in memory. Each surface is five chunks: a tag whose four bytes
    /// are written reversed, a four-byte length, then the data. Manufacturer and model are Latin-1
    /// with a zero terminator. The header is a four-byte tag followed by the length of everything
    /// after the first eight bytes.
    /// </summary>
    private static byte[] LogicCache(params (string Manufacturer, string Model)[] surfaces)
    {
        var body = new MemoryStream();
        body.Write("FCSS"u8);
        void Chunk(string tag, byte[] data)
        {
            body.Write(Encoding.Latin1.GetBytes(tag).Reverse().ToArray());
            body.Write(BitConverter.GetBytes((uint)data.Length));
            body.Write(data);
        }
        foreach (var (manufacturer, model) in surfaces)
        {
            Chunk("DEV ", new byte[0xF0]);
            Chunk("OSCN", [0]);
            Chunk("OSCH", [0]);
            Chunk("LMAN", [.. Encoding.Latin1.GetBytes(manufacturer), 0]);
            Chunk("LMOD", [.. Encoding.Latin1.GetBytes(model), 0]);
        }
        // Four zero bytes hold the header length until it is patched on the next line.
        byte[] cache = [.. "MROF"u8, 0, 0, 0, 0, .. body.ToArray()];
        // For example, a cache of 300 bytes gets the length 292, stored little-endian at offset 4.
        BinaryPrimitives.WriteUInt32LittleEndian(cache.AsSpan(4), (uint)(cache.Length - 8));
        return cache;
    }

    [Fact]
    public void Logic_forgets_this_apps_surfaces_keeps_a_backup_and_leaves_the_cache_while_logic_is_open()
    {
        string cache = Path.Combine(_home.Path, "Library", "Preferences", "com.apple.logic.pro.cs");
        Directory.CreateDirectory(Path.GetDirectoryName(cache)!);
        byte[] original = LogicCache(("Tallavik", "Tallavik Lock 1"), ("Other", "Foreign"));
        File.WriteAllBytes(cache, original);
        string backups = _home.File("backups");
        // Before any removal the cache lists the app's surface.
        Assert.True(LogicControlSurfaceCacheFile.ListsSurface("Tallavik Lock 1"));

        // The callback reports the DAW as running, so the file is left byte for byte as it was.
        Assert.Equal(LogicCacheResetOutcome.LogicIsOpen, LogicControlSurfaceCacheFile.RemoveSurfaces(["Tallavik Lock 1"], backups, () => true));
        Assert.Equal(original, File.ReadAllBytes(cache));

        Assert.Equal(LogicCacheResetOutcome.Removed, LogicControlSurfaceCacheFile.RemoveSurfaces(["Tallavik Lock 1"], backups, () => false));
        // The rewritten cache equals one built with only the other surface, so just the listed
        // model's chunks were removed.
        Assert.Equal(LogicCache(("Other", "Foreign")), File.ReadAllBytes(cache));
        // The backup holds the cache as it was before the removal.
        Assert.Equal(original, File.ReadAllBytes(Path.Combine(backups, "com.apple.logic.pro.cs.backup")));
        Assert.False(LogicControlSurfaceCacheFile.ListsSurface("Tallavik Lock 1"));

        File.WriteAllBytes(cache, [1, 2, 3]);
        // Bytes that don't parse as a cache give Failed, and the file is left untouched.
        Assert.Equal(LogicCacheResetOutcome.Failed, LogicControlSurfaceCacheFile.RemoveSurfaces(["Tallavik Lock 1"], backups, () => false));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(cache));
    }

    [Fact]
    public void An_appc_is_written_into_the_user_library_read_back_and_kept_as_bak_when_rewritten()
    {
        var plugin = TempDatabase.Plugin("Filter", 3);
        // An explicit library path skips the per-platform default lookup, so HOME itself serves as
        // the library.
        var service = new AbletonAppcService(_home.Path);

        var written = service.Write(plugin, plugin.Parameters.ToList(), "1.2.3");

        Assert.True(written.Success);
        // The path is built from the plugin's vendor and name under the VST3 folder because the
        // fixture plugin's format is VST3.
        Assert.Equal(Path.Combine(_home.Path, "Defaults", "Plug-In Configurations", "VST3", "Acme", "Filter.appc"), written.Path);
        var read = service.Read(plugin)!;
        Assert.Equal(["Param 0", "Param 1", "Param 2"], read.Groups.Single().Parameters.Select(p => p.Name));
        Assert.Equal("1.2.3", read.AppVersion);
        // A rewrite with a different version writes again and keeps the previous file as .bak.
        Assert.True(service.Write(plugin, plugin.Parameters.ToList(), "1.2.4").Wrote);
        Assert.True(File.Exists(written.Path + ".bak"));
    }

    [Fact]
    public void Omnisphere_multis_are_written_as_this_apps_and_a_foreign_one_needs_consent()
    {
        string omnisphere = _home.File("Omnisphere");
        Directory.CreateDirectory(omnisphere);
        var provider = new OmnisphereSetupProvider(basePathOverride: omnisphere);
        // An empty folder holds no preset file yet.
        Assert.Equal(PluginSetupState.DoesNotExist, provider.Inspect());

        var written = provider.Write("1.2.3");

        Assert.True(written.Success && written.Wrote);
        Assert.Equal(PluginSetupState.WrittenByIxleNor, provider.Inspect());
        Assert.True(File.Exists(Path.Combine(omnisphere, "Defaults", "initial multi.mlt_omn")));
        // Writing again with the same version leaves the file as it is.
        Assert.True(provider.Write("1.2.3") is { Success: true, Wrote: false });

        string foreign = "<Multi><MIDIlearn2><ML ID=\"1\" Ch=\"0\" Kind=\"176\" PID=\"pLevel0\"/></MIDIlearn2></Multi>";
        File.WriteAllText(written.Path, foreign);
        // A file with content the app didn't write is not overwritten without consent, and its
        // content stays.
        Assert.True(provider.Write("1.2.3").NeedsConsent);
        Assert.Equal(foreign, File.ReadAllText(written.Path));
    }

    [Fact]
    public void A_plugin_counts_as_installed_when_its_binary_is_there()
    {
        // The empty list means no extra content checks take part.
        var check = new PluginInstallCheck([]);
        string binary = Directory.CreateDirectory(_home.File("Filter.vst3")).FullName;

        Assert.True(check.IsInstalled(new Plugin { Path = binary }));
        // A path with nothing on disk counts as not installed.
        Assert.False(check.IsInstalled(new Plugin { Path = _home.File("Missing.vst3") }));
    }
}
