namespace IxleNor.Runtime.Drive;

/// <summary>
/// Reads a named text file from a Drive folder.
/// </summary>
public interface IGoogleDriveService
{
    Task<string?> DownloadTextAsync(string fileName, string folderId, CancellationToken ct = default);
}
