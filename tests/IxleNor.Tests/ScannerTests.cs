/*
 * Runs the plugin scanner service over generated bundle folders, keeping its job records in a
 * SQLite file per test, and checks what it reports. Scan wires the service's events into lists and
 * waits for ScanCompleted. The second test swaps the scanner executable for a wrapper while a scan
 * is already waiting for it.
 */
using IxleNor.Core.Logging;
using IxleNor.Core.Scanner;
using IxleNor.PluginScanner;
using IxleNor.PluginScanner.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace IxleNor.Tests;

[Collection("AppEnvironment")]
public class ScannerTests
{
    /// <summary>
    /// Starts the scanner loop on one folder and collects each scanned and failed plugin; it
    /// returns when ScanCompleted fires, throws if that takes more than 60 seconds, and disposes
    /// the service on return.
    /// </summary>
    static async Task<(List<PluginScanData> Scanned, List<PluginScanData> Failed)> Scan(ScannerDatabaseService jobs, string folder)
    {
        List<PluginScanData> scanned = [], failed = [];
        var completed = new TaskCompletionSource();
        using var scanner = new PluginScannerService(new ConsoleLoggerService(), new ScannerSettings(1, 30, [folder]), jobs);
        scanner.PluginScanned += (_, data) => scanned.Add(data);
        scanner.PluginScanFailed += (_, data) => failed.Add(data);
        scanner.ScanCompleted += (_, _) => completed.TrySetResult();
        await scanner.StartScannerLoop();
        await completed.Task.WaitAsync(TimeSpan.FromSeconds(60));
        return (scanned, failed);
    }

    [Fact]
    public async Task A_bundle_the_scanner_cannot_read_fails_and_an_unchanged_folder_is_not_scanned_again()
    {
        using var temp = new TempDir();
        var options = new DbContextOptionsBuilder<ScannerDbContext>().UseSqlite($"Data Source={temp.File("scanner.db")}").Options;
        // Creates the schema once up front; the pooled factory then hands out contexts on the same
        // file.
        using (var db = new ScannerDbContext(options)) db.Database.EnsureCreated();
        var jobs = new ScannerDatabaseService(new PooledDbContextFactory<ScannerDbContext>(options));
        string plugins = Directory.CreateDirectory(temp.File("plugins")).FullName;
        Bundles.Make(plugins, "Filter", "AAAA", 2);
        // A bundle folder holding only an empty Contents folder, which the scanner fails to read.
        Directory.CreateDirectory(Path.Combine(plugins, "Broken.vst3", "Contents"));

        var (scanned, failed) = await Scan(jobs, plugins);

        Assert.Equal(["Filter"], scanned.Select(s => s.Name));
        Assert.Equal(2, scanned[0].Parameters!.Count);
        Assert.Equal(Path.Combine(plugins, "Broken.vst3"), Assert.Single(failed).PluginPath);
        // The failure is also counted in the job database.
        Assert.Equal(1, await jobs.GetNumberOfFailedScans());

        (scanned, failed) = await Scan(jobs, plugins);
        // Same database, same folder: the second scan reports nothing at all.
        Assert.Empty(scanned);
        Assert.Empty(failed);
    }

    [Fact]
    public async Task Scanning_goes_on_once_the_scanner_can_start_and_reads_a_length_prefix_sent_in_pieces()
    {
        using var temp = new TempDir();
        var options = new DbContextOptionsBuilder<ScannerDbContext>().UseSqlite($"Data Source={temp.File("scanner.db")}").Options;
        using (var db = new ScannerDbContext(options)) db.Database.EnsureCreated();
        string plugins = Directory.CreateDirectory(temp.File("plugins")).FullName;
        Bundles.Make(plugins, "Filter", "AAAA", 2);
        string scanner = Path.Combine(Environment.CurrentDirectory, "PluginScanner.exe"), real = temp.File("scanner.py");
        // The scanner is moved aside first, so the scan starts with no scanner to run.
        File.Move(scanner, real);
        try
        {
            var scan = Scan(new ScannerDatabaseService(new PooledDbContextFactory<ScannerDbContext>(options)), plugins);
            // The scan is left waiting a second before the scanner comes back.
            await Task.Delay(1000);
            // The scanner as it is, but each message's first byte goes out on its own.
            File.Copy(real, scanner);
            // The wrapper replaces socket.sendall so each send is split after its first byte with
            // a 50 ms pause, then runs the moved scanner as the main script; the service has to
            // rebuild the length prefix from the two pieces.
            File.WriteAllText(scanner, $"""
                #!/usr/bin/env python3
                import runpy, socket, time
                sendall = socket.socket.sendall
                socket.socket.sendall = lambda self, data: (sendall(self, data[:1]), time.sleep(0.05), sendall(self, data[1:]))
                runpy.run_path("{real}", run_name="__main__")
                """);
            var (scanned, _) = await scan;
            Assert.Equal(2, Assert.Single(scanned).Parameters!.Count);
        }
        finally
        {
            // Puts the real scanner back even when the test fails.
            File.Move(real, scanner, overwrite: true);
        }
    }
}
