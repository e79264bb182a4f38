namespace IxleNor.Data;

using Microsoft.Data.Sqlite;

/// <summary>
/// Copies the SQLite database to a tidied copy for support. Only the copy is trimmed.
/// </summary>
public static class DatabaseSnapshot
{
    /// <summary>
    /// The copy is taken without opening the live file for writing, and only the destination is
    /// ever trimmed, so the live database keeps its tokens, parameters and file contents.
    /// </summary>
    public static void CreateForSupport(string sourcePath, string destinationPath)
    {
        CopyWithoutWriting(sourcePath, destinationPath);
        TrimForSupport(destinationPath);
    }

    /// <summary>
    /// A full copy for another channel's database, less the auth tokens of whoever signed in
    /// here.
    /// </summary>
    public static void CreateWithoutCredentials(string sourcePath, string destinationPath)
    {
        Copy(sourcePath, destinationPath);
        using var connection = new SqliteConnection(ConnectionString(destinationPath));
        connection.Open();
        ExecuteIfTableExists(connection, "AuthTokens", "DELETE FROM AuthTokens");
    }

    /// <summary>
    /// Copies the database without ever opening the live file for writing. Opening a WAL
    /// database read-write just to copy it would write to the live file on close, which
    /// is exactly what the support backup must avoid.
    /// </summary>
    public static void CopyWithoutWriting(string sourcePath, string destinationPath)
    {
        // With both WAL sidecars present, the backup API reads a consistent snapshot through a
        // read-only connection, which a plain file copy could not guarantee.
        if (File.Exists(sourcePath + "-wal")
            && File.Exists(sourcePath + "-shm"))
        {
            Backup($"{ConnectionString(sourcePath)};Mode=ReadOnly", destinationPath);
            return;
        }

        string beforeCopy = Fingerprint(sourcePath);
        File.Copy(sourcePath, destinationPath, overwrite: true);
        foreach (string suffix in SidecarSuffixes)
        {
            if (File.Exists(sourcePath + suffix))
            {
                File.Copy(sourcePath + suffix, destinationPath + suffix, overwrite: true);
            }
        }

        // Length and write time of the main file and every sidecar are compared, so a write to any
        // of them during the copy fails the copy instead of yielding a torn snapshot.
        if (Fingerprint(sourcePath) != beforeCopy)
        {
            throw new IOException($"{sourcePath} was written to while it was being copied.");
        }
    }

    private static string Fingerprint(string sourcePath)
    {
        return string.Join('|', WatchedSuffixes.Select(suffix =>
        {
            var info = new FileInfo(sourcePath + suffix);
            // A missing file yields "-", so a sidecar that appears or vanishes mid-copy also
            // changes the fingerprint.
            return info.Exists ? $"{info.Length}:{info.LastWriteTimeUtc.Ticks}" : "-";
        }));
    }

    /// <summary>Uses SQLite's own backup API: a file copy races the WAL.</summary>
    private static void Backup(string sourceConnectionString, string destinationPath)
    {
        using var source = new SqliteConnection(sourceConnectionString);
        using var destination = new SqliteConnection(ConnectionString(destinationPath));
        source.Open();
        destination.Open();
        // The destination is overwritten page by page, so any earlier content at that path is
        // replaced.
        source.BackupDatabase(destination);
    }

    private static void Copy(string sourcePath, string destinationPath)
    {
        Backup(ConnectionString(sourcePath), destinationPath);
    }

    private static void TrimForSupport(string destinationPath)
    {
        using var connection = new SqliteConnection(ConnectionString(destinationPath));
        connection.Open();

        // Auth provider tokens are client-side OAuth artifacts: a previous user's data
        // in an untimed archive, not support information.
        ExecuteIfTableExists(connection, "AuthTokens", "DELETE FROM AuthTokens");

        // Parameters is the one table that grows without bound; only names that a
        // mapping or a translated profile slot refers to are kept.
        ExecuteIfTableExists(connection, "Parameters", """
            CREATE TEMP TABLE MappedNames AS
                SELECT DISTINCT PluginId, Name FROM Parameters WHERE Id IN (
                    SELECT ParameterId FROM ParameterMappings
                    UNION SELECT ParameterId FROM TranslatedProfileSlots);
            CREATE UNIQUE INDEX temp.IX_MappedNames ON MappedNames (PluginId, Name);
            DELETE FROM Parameters WHERE NOT EXISTS (
                SELECT 1 FROM MappedNames m
                WHERE m.PluginId = Parameters.PluginId AND m.Name = Parameters.Name);
            DROP TABLE MappedNames;
            """);

        // User-authored source text. What an import is made of has no bearing on whether
        // it failed; the mappings it produced do.
        ExecuteIfTableExists(connection, "ConfigurationFile", "UPDATE ConfigurationFile SET Content = NULL");

        // Without VACUUM the deleted rows and nulled contents would stay in free pages of the
        // copy.
        Execute(connection, "VACUUM");
    }

    private static void ExecuteIfTableExists(SqliteConnection connection, string table, string sql)
    {
        using var check = connection.CreateCommand();
        check.CommandText = "SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = $table";
        check.Parameters.AddWithValue("$table", table);

        // A database without the table gets no trim step for it rather than an error, which keeps
        // older schemas copyable.
        if (check.ExecuteScalar() != null)
        {
            Execute(connection, sql);
        }
    }

    private static void Execute(SqliteConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Pooling is off so that disposing the connection closes the file handle and the copy can be
    /// moved or deleted at once.
    /// </summary>
    private static string ConnectionString(string path) => $"Data Source={path};Pooling=False";

    /// <summary>
    /// The -shm index is never copied because SQLite rebuilds it; it is still watched for changes
    /// below.
    /// </summary>
    private static readonly string[] SidecarSuffixes = ["-wal", "-journal"];

    private static readonly string[] WatchedSuffixes = ["", "-wal", "-journal", "-shm"];
}
