// Stand-in for the Google Drive v3 client (Google.Apis.Drive.v3), which NuGet does not serve here,
// and for Drive itself, which can't be reached. It works on a local folder tree: the root is the
// IXLENOR_DRIVE_ROOT environment variable, a folder id is the name of a folder under the root,
// and a file's id is its path. Only the members GoogleDriveService calls are here.
using System.Text.RegularExpressions;
using Google.Apis.Services;

namespace Google.Apis.Drive.v3;

public class DriveService(BaseClientService.Initializer initializer)
{
    public BaseClientService.Initializer Initializer { get; } = initializer;

    public FilesResource Files { get; } = new();

    public static class Scope
    {
        public const string DriveReadonly = "https://www.googleapis.com/auth/drive.readonly";
    }
}

public partial class FilesResource
{
    public ListRequest List() => new();

    public GetRequest Get(string fileId) => new(fileId);

    public partial class ListRequest
    {
        public string? Q { get; set; }
        public string? Fields { get; set; }
        public bool? SupportsAllDrives { get; set; }
        public bool? IncludeItemsFromAllDrives { get; set; }

        /// <summary>Answers "name = '…' and '…' in parents": the named file in that folder, if it is there.</summary>
        public Task<FileList> ExecuteAsync(CancellationToken ct = default)
        {
            var query = Query().Match(Q ?? "");
            if (!query.Success)
                throw new NotSupportedException($"Query not supported by the Drive stand-in: {Q}");

            string name = Regex.Unescape(query.Groups["name"].Value);
            string root = Environment.GetEnvironmentVariable("IXLENOR_DRIVE_ROOT") ?? "";
            string path = Path.Combine(root, query.Groups["folder"].Value, name);
            var files = root != "" && System.IO.File.Exists(path) ? new List<File> { new() { Id = path } } : [];
            return Task.FromResult(new FileList { Files = files });
        }

        [GeneratedRegex(@"^name = '(?<name>(?:[^'\\]|\\.)*)' and '(?<folder>[^']+)' in parents")]
        private static partial Regex Query();
    }

    public class GetRequest(string fileId)
    {
        public bool? SupportsAllDrives { get; set; }

        public async Task DownloadAsync(Stream stream, CancellationToken ct = default)
        {
            await using var file = System.IO.File.OpenRead(fileId);
            await file.CopyToAsync(stream, ct);
        }
    }
}

public class FileList
{
    public IList<File>? Files { get; set; }
}

public class File
{
    public string? Id { get; set; }
}
