/*
 * Wraps a Google Drive v3 client that is authorised as a service account with read-only scope, and
 * fetches a text file by name from one folder. Create assembles the credential JSON in memory from
 * the given key id and key, and the private constructor stores the resulting client.
 * DownloadTextAsync first lists matching files to get an id, then downloads that file's bytes and
 * decodes them as UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;

namespace IxleNor.Runtime.Drive;

public class GoogleDriveService : IGoogleDriveService
{
	private readonly DriveService _drive;

	private GoogleDriveService(DriveService drive)
	{
		_drive = drive;
	}

	/// <summary>
	/// Create a service from a service-account private key.
	/// </summary>
	public static GoogleDriveService Create(string privateKeyId, string privateKey)
	{
		// Turns escaped backslash-n pairs into real line breaks, so a key stored on a single line
		// still parses as a multi-line PEM block.
		var key = privateKey.Replace("\\n", "\n");
		var json = JsonSerializer.Serialize(new
		{
			type                        = "service_account",
			project_id                  = "your-project-id",
			private_key_id              = privateKeyId,
			private_key                 = key,
			client_email                = "service-account@your-project-id.iam.gserviceaccount.com",
			client_id                   = "000000000000000000000",
			auth_uri                    = "https://accounts.google.com/o/oauth2/auth",
			token_uri                   = "https://oauth2.googleapis.com/token",
			auth_provider_x509_cert_url = "https://www.googleapis.com/oauth2/v1/certs",
			client_x509_cert_url        = "https://www.googleapis.com/robot/v1/metadata/x509/service-account%40your-project-id.iam.gserviceaccount.com",
			universe_domain              = "googleapis.com",
		});

		using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
		var credential = GoogleCredential
			.FromStream(stream)
			.CreateScoped(DriveService.Scope.DriveReadonly);

		return new GoogleDriveService(new DriveService(new BaseClientService.Initializer
		{
			HttpClientInitializer = credential,
			ApplicationName       = "IxleNor",
		}));
	}

	/// <summary>
	/// Download a text file from Google Drive by searching for it in a folder.
	/// Returns the file content, or null if not found.
	/// </summary>
	public async Task<string?> DownloadTextAsync(string fileName, string folderId, CancellationToken ct = default)
	{
		// The folder id is placed between quotes in the query text without escaping. Only letters,
		// digits, underscores and hyphens are accepted; anything else throws ArgumentException
		// before any request is made.
		if (!System.Text.RegularExpressions.Regex.IsMatch(folderId, @"^[a-zA-Z0-9_\-]+$"))
			throw new ArgumentException($"Invalid Drive folder ID: {folderId}", nameof(folderId));

		// Backslashes are doubled before quotes are escaped, because the reverse order would
		// double the backslash added for each quote. For example, a'b.txt becomes a\'b.txt.
		var escapedName = fileName.Replace("\\", "\\\\").Replace("'", "\\'");
		var search = _drive.Files.List();
		search.Q = $"name = '{escapedName}' and '{folderId}' in parents and trashed = false";
		search.Fields = "files(id)";
		search.SupportsAllDrives = true;
		search.IncludeItemsFromAllDrives = true;

		var response = await search.ExecuteAsync(ct);
		// If several non-trashed files share the name, the first one returned is used; an empty or
		// missing list yields null.
		var fileId = response.Files?.FirstOrDefault()?.Id;

		if (fileId is null)
			return null;

		var get = _drive.Files.Get(fileId);
		get.SupportsAllDrives = true;
		using var stream = new MemoryStream();
		await get.DownloadAsync(stream, ct);

		return Encoding.UTF8.GetString(stream.ToArray());
	}
}
