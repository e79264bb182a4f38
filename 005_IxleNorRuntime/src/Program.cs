/*
 * Console entry point that wires the runtime by hand. It loads native libraries, configures the
 * application's working directory, reads settings from an optional appsettings.json plus
 * environment variables, and opens the production SQLite database. It then either scans plugins
 * into the database or builds a SessionRunner. That runner combines the repositories, a Cubase DAW
 * service, an optional cloud client and an optional AI mapping pipeline. Secrets come from
 * environment variables. After the session ends, any pending upload is awaited before the process
 * exits.
 */
using System.Runtime.CompilerServices;
using IxleNor.Core.FeatureGates;
using IxleNor.Core.Logging;
using IxleNor.Core.Platform;
using IxleNor.Core.Plugins;
using IxleNor.Core.Utilities;
using IxleNor.Data;
using IxleNor.Data.Garrotia;
using IxleNor.MidiExplorer.Interop;
using IxleNor.PluginScanner;
using IxleNor.PluginScanner.Database;
using IxleNor.Runtime.Cloud;
using IxleNor.Runtime.Controllers;
using IxleNor.Runtime.Daw;
using IxleNor.Runtime.Drive;
using IxleNor.Runtime.Mapping;
using IxleNor.Runtime.Mapping.Steps;
using IxleNor.Runtime.Secrets;
using IxleNor.Runtime.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;

namespace IxleNor.Runtime;

/// <summary>
/// The console program. `scan` scans the plugin folders into the database; with no argument it
/// runs a controller session against the DAW until Enter is pressed.
/// </summary>
abstract class Program
{
    private static async Task Main(string[] args)
    {
        // Forces NativeDllLoader's static constructor to run now, before any other code in Main.
        RuntimeHelpers.RunClassConstructor(typeof(NativeDllLoader).TypeHandle);
        // Runs before the working-directory and connection-string calls below, which read from
        // AppEnvironment.
        AppEnvironment.Configure("Tallavik", "Tallavik");
        AppEnvironment.EnsureWorkingDirectoryExists();

        // Environment variables are added after the JSON file, so a variable overrides the same
        // key from the file.
        IConfiguration configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppEnvironment.GetWorkingDirectory(), "appsettings.json"), optional: true)
            .AddEnvironmentVariables()
            .Build();
        var settings = new JsonSettingsService(configuration);
        var secrets = new EnvironmentSecretsService();

        var options = new DbContextOptionsBuilder<IxleNorDbContext>()
            .UseSqlite(AppEnvironment.GetSqliteConnectionString(ChannelDatabaseName.For("tallavik", ReleaseChannel.Production)))
            .Options;
        // This context lives until Main returns. Some repositories below take it directly, while
        // others create their own contexts through the factory.
        await using var db = new IxleNorDbContext(options);
        // Runs before the branch, so both scan mode and session mode see an initialized database.
        db.InitializeDatabase();
        var factory = new IxleNorDbContextFactory(options);
        var plugins = new SqlitePluginRepository(factory);

        // Matches only when there is exactly one argument, "scan"; any other arguments start a
        // session.
        if (args is ["scan"])
        {
            await ScanAsync(settings, plugins);
            return;
        }

        var profiles = new SqliteProfileRepository(factory);
        var ranked = new SqliteRankedProfileRepository(factory);
        // Disposed when Main ends, which is after PendingUpload has been awaited.
        using var daw = new CubaseDawService();
        // The cloud client and the mapping pipeline may be null, when their settings or secrets
        // are missing.
        var runner = new SessionRunner(
            new SqliteControllerDeviceRepository(factory),
            new ControllerLayoutService(new SqliteControllerLayoutRepository(db)),
            new ProfileTranslationService(new SqliteTranslatedProfileRepository(db), new LinearProfileTranslationStrategy()),
            plugins,
            profiles,
            new GarrotiaProfileImporter(
                new SqliteGarrotiaSource($"Data Source={settings.LoadPreferences().GarrotiaDatabasePath}"), plugins, profiles),
            daw,
            new RankedSlotAssignmentService(ranked),
            ranked,
            CloudClient(configuration, ranked),
            await MappingPipelineAsync(configuration, secrets, profiles));

        // When RunAsync gives no session, nothing waits for Enter and Main moves straight on to
        // the pending upload.
        using (var session = await runner.RunAsync())
        {
            if (session is not null)
            {
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }

        // Awaited after the session is disposed, so an upload that has started can finish before
        // the DAW service and the database are disposed.
        await runner.PendingUpload;
    }

    /// <summary>The cloud's ranked profiles, when the CloudBaseUrl setting names the service.</summary>
    private static IxleNorCloudClient? CloudClient(IConfiguration configuration, SqliteRankedProfileRepository ranked) =>
        configuration["CloudBaseUrl"] is { Length: > 0 } baseUrl
            ? new IxleNorCloudClient(baseUrl, ranked, new HttpClient())
            : null;

    /// <summary>
    /// The AI mapping, when an OpenAI key is set; its prompts come from Drive when the Google
    /// service account is set, else from the local prompts folder alone.
    /// </summary>
    private static async Task<ProfileMappingPipeline?> MappingPipelineAsync(
        IConfiguration configuration, ISecretsService secrets, SqliteProfileRepository profiles)
    {
        // Without an OpenAI key there is no pipeline at all, and no Drive secrets are read.
        string? openAiKey = await secrets.GetAsync(VaultSecretKeys.OpenAiApiKey);
        if (string.IsNullOrEmpty(openAiKey))
            return null;

        string? privateKeyId = await secrets.GetAsync(VaultSecretKeys.GoogleServiceAccountPrivateKeyId);
        string? privateKey = await secrets.GetAsync(VaultSecretKeys.GoogleServiceAccountPrivateKey);
        // Drive is used only when both the private key ID and the private key are non-empty.
        IGoogleDriveService? drive = string.IsNullOrEmpty(privateKeyId) || string.IsNullOrEmpty(privateKey)
            ? null
            : GoogleDriveService.Create(privateKeyId, privateKey);
        // An empty or missing endpoint becomes null.
        string? endpoint = configuration["OpenAiEndpoint"];

        // The steps are handed over in this list order. Missing folder IDs become empty strings.
        return new ProfileMappingPipeline(
        [
            new FilterParametersStep(),
            new DownloadPromptFilesStep(drive,
                await secrets.GetAsync(VaultSecretKeys.GoogleDriveMainFolderId) ?? "",
                await secrets.GetAsync(VaultSecretKeys.GoogleDrivePluginFolderId) ?? ""),
            new GenerateMappingStep(openAiKey, string.IsNullOrEmpty(endpoint) ? null : new Uri(endpoint)),
            new ValidateMappingStep(),
            new BuildProfileStep(),
            new SaveProfileStep(profiles),
        ]);
    }

    /// <summary>
    /// Scans the VST3 folders the settings name; each plugin the scanner reads is saved with its
    /// parameters, and each it can't read is logged.
    /// </summary>
    private static async Task ScanAsync(JsonSettingsService settings, SqlitePluginRepository plugins)
    {
        // The scanner keeps its own database file, separate from the main database.
        var scannerOptions = new DbContextOptionsBuilder<ScannerDbContext>()
            .UseSqlite(AppEnvironment.GetSqliteConnectionString("scanner.db"))
            .Options;
        // This context only creates the schema and is disposed right away. The scanner opens its
        // own contexts from a pool built on the same options.
        await using (var scannerDb = new ScannerDbContext(scannerOptions))
            await scannerDb.Database.EnsureCreatedAsync();

        var logger = new ConsoleLoggerService();
        var scannerSettings = new ScannerSettings(
            ScannerSettings.ResolveParallelProcesses(0), 60, settings.GetVst3PluginLocations());
        using var scanner = new PluginScannerService(logger, scannerSettings,
            new ScannerDatabaseService(new PooledDbContextFactory<ScannerDbContext>(scannerOptions)));

        // StartScannerLoop is awaited first and then this source, so ScanAsync returns only after
        // ScanCompleted has fired.
        var completed = new TaskCompletionSource();
        scanner.PluginScanned += (_, scan) =>
        {
            // Type and Format are parsed from the scanner's strings, while missing parameters
            // become an empty list.
            var plugin = new Plugin
            {
                Name = scan.Name,
                Vendor = scan.Vendor,
                Version = scan.Version,
                Category = scan.Category,
                Type = EnumParser.ParseTypeFromString(scan.Category),
                Format = EnumParser.ParseFormatFromString(scan.Format),
                Identifier = scan.Identifier,
                Path = scan.PluginPath,
                BundleName = scan.BundleName,
                Parameters = scan.Parameters ?? [],
            };
            // Saved before the next result is handed on, so the scan completes only once all are stored.
            plugins.UpsertAsync(plugin).GetAwaiter().GetResult();
            logger.Log($"Saved {plugin.VendorPrefixedName} with {plugin.Parameters.Count} parameters", "SCAN");
        };
        // A failed plugin is logged and not saved, and the scan continues.
        scanner.PluginScanFailed += (_, scan) => logger.LogWarning($"{scan.PluginPath}: {scan.ErrorMessage}", "SCAN");
        // TrySetResult keeps a repeated completion event from throwing.
        scanner.ScanCompleted += (_, _) => completed.TrySetResult();

        await scanner.StartScannerLoop();
        await completed.Task;
    }
}
