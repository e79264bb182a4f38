/*
 * Reads user profiles from a SQLite database and converts them into NodeUserProfile objects, each
 * with its pages and parameter mappings. ReadUserProfilesAsync opens a temporary copy of the
 * database and hands the connection to ReadAsync. ReadAsync reads the profile header rows, loads
 * each plugin's parameter map once and reuses it, then gathers the pages for each profile. The
 * temporary copy and its side files are deleted whether reading succeeds or throws.
 */
using Microsoft.Data.Sqlite;
using IxleNor.Core.Controls;
using IxleNor.Core.NodeImport;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;

namespace IxleNor.Data.NodeImport;

//  Reads a Node Tallavik SQLite database and lifts it into the shared NodeUserProfile model.
//  The database is copied first and the copy opened with pooling off.

public class SqliteNodeProfileSource : INodeProfileSource
{
    /// <summary>
    /// May be null. A null or missing path makes ReadUserProfilesAsync return an empty list instead
    /// of throwing.
    /// </summary>
    private string? databasePath;

    public SqliteNodeProfileSource(string? nodeDatabasePath)
    {
        databasePath = nodeDatabasePath;
    }

    public async Task<IReadOnlyList<NodeUserProfile>> ReadUserProfilesAsync(CancellationToken ct = default)
    {
        if (!File.Exists(databasePath))
            return Array.Empty<NodeUserProfile>();

        // A fresh GUID gives each call its own copy, so calls running at the same time never share
        // a file.
        string snapshotPath = Path.Combine(Path.GetTempPath(), $"tallavik-node-{Guid.NewGuid():N}.db");

        try
        {
            DatabaseSnapshot.CopyWithoutWriting(databasePath!, snapshotPath);

            // The await using disposes the connection at the end of the try block, before finally
            // runs. With pooling off, that disposal releases the file, so the deletes below can
            // succeed.
            await using SqliteConnection connection = new($"Data Source={snapshotPath};Pooling=False");
            await connection.OpenAsync(ct);

            return await ReadAsync(connection, ct);
        }
        finally
        {
            // SQLite may create -wal, -shm or -journal files beside the copy. File.Delete does not
            // throw when a file is absent, so every candidate can be listed.
            foreach (string path in new[] { snapshotPath, snapshotPath + "-wal", snapshotPath + "-shm", snapshotPath + "-journal" })
                File.Delete(path);
        }
    }

    private static async Task<IReadOnlyList<NodeUserProfile>> ReadAsync(SqliteConnection connection, CancellationToken ct)
    {
        List<ProfileHeader> headers = await ReadProfileHeadersAsync(connection, ct);
        bool hasUniqueIds = await HasColumnAsync(connection, "Parameters", "UniqueId", ct);
        Dictionary<int, IReadOnlyDictionary<int, (string UniqueId, ParamRef Ref)>> parametersByPlugin = new();
        List<NodeUserProfile> profiles = new();

        foreach (ProfileHeader header in headers)
        {
            // Caches parameter maps by plugin. For example, three profiles on plugin 7 cause one
            // parameter query, not three.
            if (!parametersByPlugin.TryGetValue(header.PluginId, out IReadOnlyDictionary<int, (string UniqueId, ParamRef Ref)>? parameters))
            {
                parameters = await ReadParametersAsync(connection, header.PluginId, hasUniqueIds, ct);
                parametersByPlugin[header.PluginId] = parameters;
            }

            IReadOnlyList<NodeProfilePage> pages = await ReadPagesAsync(connection, header.Id, parameters, ct);
            profiles.Add(new NodeUserProfile(
                header.Id,
                header.Name,
                header.IsDefault,
                header.PrimaryColorOverride,
                header.SecondaryColorOverride,
                header.CreatedAt,
                header.UpdatedAt,
                header.PluginIdentifier,
                header.PluginFormat,
                pages));
        }

        return profiles;
    }

    private static async Task<List<ProfileHeader>> ReadProfileHeadersAsync(SqliteConnection connection, CancellationToken ct)
    {
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = """
            SELECT p.Id, p.Name, p.IsDefault, p.PrimaryColorOverride, p.SecondaryColorOverride,
                   p.CreatedAt, p.UpdatedAt, p.PluginId, pl.Identifier, pl.Format
            FROM Profiles p
            JOIN Plugins pl ON pl.Id = p.PluginId
            WHERE p.IsUserProfile = 1
            ORDER BY p.Id
            """;

        List<ProfileHeader> headers = new();
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(ct);

        while (await reader.ReadAsync(ct))
        {
            headers.Add(new ProfileHeader(
                reader.GetInt32(0),
                reader.GetString(1),
                reader.GetBoolean(2),
                unchecked((uint)reader.GetInt64(3)),
                unchecked((uint)reader.GetInt64(4)),
                DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc),
                DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc),
                reader.GetInt32(7),
                reader.GetString(8),
                (PluginFormat)reader.GetInt32(9)));
        }

        return headers;
    }

    private static async Task<IReadOnlyDictionary<int, (string UniqueId, ParamRef Ref)>> ReadParametersAsync(
        SqliteConnection connection,
        int pluginId,
        bool hasUniqueIds,
        CancellationToken ct)
    {
        await using SqliteCommand command = connection.CreateCommand();
        // Only one of two fixed strings is interpolated here. When the column is missing, the
        // empty literal keeps the result at four columns, so index 3 stays valid.
        command.CommandText = $"""
            SELECT Id, "Index", Name, {(hasUniqueIds ? "UniqueId" : "''")}
            FROM Parameters
            WHERE PluginId = $pluginId
            """;
        command.Parameters.AddWithValue("$pluginId", pluginId);

        List<Parameter> parameters = new();
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(ct);

        while (await reader.ReadAsync(ct))
        {
            parameters.Add(new Parameter
            {
                Id = reader.GetInt32(0),
                Index = reader.GetInt32(1),
                Name = reader.GetString(2),
                UniqueId = reader.IsDBNull(3) ? "" : reader.GetString(3),
            });
        }

        ParamRefIndex refs = new(parameters);

        // Keeps only the parameters for which ParamRefIndex returns a reference, keyed by
        // parameter Id. ToDictionary throws if an Id repeats.
        return parameters
            .Where(p => refs.ById(p.Id) != null)
            .ToDictionary(p => p.Id, p => (p.UniqueId, refs.ById(p.Id)!.Value));
    }

    private static async Task<IReadOnlyList<NodeProfilePage>> ReadPagesAsync(
        SqliteConnection connection,
        int profileId,
        IReadOnlyDictionary<int, (string UniqueId, ParamRef Ref)> parameters,
        CancellationToken ct)
    {
        await using SqliteCommand command = connection.CreateCommand();
        // The LEFT JOIN yields one row per mapping, and a single row with NULL mapping columns for
        // a page that has no mappings. The ordering keeps each page's rows together so that they
        // can be grouped in one pass.
        command.CommandText = """
            SELECT pp.Id, pp.PageName, pp.PageIndex,
                   pm.DeviceIndex, pm.ControlType, pm.ControlBehaviorType, pm.ParameterId
            FROM ProfilePages pp
            LEFT JOIN ParameterMappings pm ON pm.ProfilePageId = pp.Id
            WHERE pp.ProfileId = $profileId
            ORDER BY pp.PageIndex, pp.Id, pm.DeviceIndex
            """;
        command.Parameters.AddWithValue("$profileId", profileId);

        List<(int PageId, string Name, int PageIndex, List<NodeParameterMapping> Mappings)> pages = new();
        await using SqliteDataReader reader = await command.ExecuteReaderAsync(ct);

        while (await reader.ReadAsync(ct))
        {
            int pageId = reader.GetInt32(0);

            // Starts a new page whenever the page Id changes. For example, rows (10,m1), (10,m2),
            // (11,NULL) produce page 10 with two mappings and page 11 with none.
            if (pages.Count == 0 || pages[^1].PageId != pageId)
                pages.Add((pageId, reader.GetString(1), reader.GetInt32(2), new List<NodeParameterMapping>()));

            // A NULL DeviceIndex marks a page with no mappings. Mappings whose ParameterId has no
            // entry in this plugin's parameter map are dropped silently.
            if (!reader.IsDBNull(3) && parameters.TryGetValue(reader.GetInt32(6), out (string UniqueId, ParamRef Ref) value))
            {
                pages[^1].Mappings.Add(new NodeParameterMapping(
                    reader.GetInt32(3),
                    (ControlType)reader.GetInt32(4),
                    (ControlBehaviorType)reader.GetInt32(5),
                    value.UniqueId,
                    value.Ref));
            }
        }

        // The page's database Id is used only for grouping and is not carried into the result.
        return pages.Select(p => new NodeProfilePage(p.Name, p.PageIndex, p.Mappings)).ToList();
    }

    private static async Task<bool> HasColumnAsync(SqliteConnection connection, string table, string column, CancellationToken ct)
    {
        await using SqliteCommand command = connection.CreateCommand();
        command.CommandText = "SELECT 1 FROM pragma_table_info($table) WHERE name = $column";
        command.Parameters.AddWithValue("$table", table);
        command.Parameters.AddWithValue("$column", column);
        return await command.ExecuteScalarAsync(ct) != null;
    }

    /// <summary>
    /// Holds one profile row. PluginId is the parameter-cache key, and PluginIdentifier and
    /// PluginFormat are copied into the profile.
    /// </summary>
    private sealed record ProfileHeader(
        int Id,
        string Name,
        bool IsDefault,
        uint PrimaryColorOverride,
        uint SecondaryColorOverride,
        DateTime CreatedAt,
        DateTime UpdatedAt,
        int PluginId,
        string PluginIdentifier,
        PluginFormat PluginFormat);
}
