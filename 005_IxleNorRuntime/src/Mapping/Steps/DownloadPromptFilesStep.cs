/*
 * Fills the context with three prompt texts: the global mapping rules and naming conventions from
 * the main Drive folder, and a per-plugin file from the plugin folder. Each file is read from a
 * local prompts cache when present; otherwise it is downloaded and cached. Any file that cannot be
 * found stays null.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxleNor.Core.Platform;
using IxleNor.Runtime.Drive;

namespace IxleNor.Runtime.Mapping.Steps;

public class DownloadPromptFilesStep : IProfileMappingStep
{
	/// <summary>
	/// The cache directory sits under the working directory and is computed once per process.
	/// </summary>
	private static readonly string PromptsDir = Path.Combine(AppEnvironment.GetWorkingDirectory(), "prompts");
	private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

	private readonly IGoogleDriveService? _driveService;
	private readonly string _mainFolderId;
	private readonly string _pluginFolderId;

	public DownloadPromptFilesStep(
		IGoogleDriveService? driveService,
		string mainFolderId,
		string pluginFolderId)
	{
		_driveService = driveService;
		_mainFolderId = mainFolderId;
		_pluginFolderId = pluginFolderId;
	}

	public async Task ExecuteAsync(ProfileMappingContext context, CancellationToken ct)
	{
		context.GlobalMappingRules = await GetOrDownloadAsync("IxleNor Global Mapping Rules.txt", _mainFolderId, ct);
		context.NamingConventions = await GetOrDownloadAsync("Parameter Naming Conventions.txt", _mainFolderId, ct);

		// For example, vendor V, name N and format VST3 give "V N VST3.txt".
		var pluginFileName = $"{context.Plugin.Vendor} {context.Plugin.Name} {context.Plugin.Format}.txt";
		context.PluginRules = await GetOrDownloadAsync(pluginFileName, _pluginFolderId, ct);
	}

	private async Task<string?> GetOrDownloadAsync(string fileName, string folderId, CancellationToken ct)
	{
		// Characters invalid in file names become underscores for the local path only; Drive is
		// still searched by the original name. For example, "A/B.txt" is cached as "A_B.txt".
		var safe = string.Concat(fileName.Select(c => Array.IndexOf(InvalidFileNameChars, c) >= 0 ? '_' : c));
		var localPath = Path.Combine(PromptsDir, safe);

		// A cached file always wins and is never refreshed from Drive.
		if (File.Exists(localPath))
			return await File.ReadAllTextAsync(localPath, ct);

		// A null result (file not found, or no Drive configured) is returned without writing, so
		// the next run tries Drive again.
		if (_driveService is null)
			return null;
		var content = await _driveService.DownloadTextAsync(fileName, folderId, ct);
		if (content is not null)
		{
			// The directory is created only when there is content to write.
			Directory.CreateDirectory(PromptsDir);
			await File.WriteAllTextAsync(localPath, content, ct);
		}

		return content;
	}
}
