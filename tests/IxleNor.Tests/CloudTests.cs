/*
 * Runs the cloud client against a local server script started as a child process, with a SQLite
 * mirror on a temp file. One test uploads a profile and fetches it back into the mirror. The other
 * checks that a missing profile yields null and leaves the mirror's existing row alone, while a
 * server that fails the fetch in another way makes it throw.
 */
using IxleNor.Core.Cloud;
using IxleNor.Data;
using IxleNor.Runtime.Cloud;

namespace IxleNor.Tests;

public class CloudTests
{
    /// <summary>A stand-in server of stubs/, started on a free port; its base URL.</summary>
    public static (Child Server, string Url) Start(string script)
    {
        var server = new Child(Child.RepoFile(script), "0");
        return (server, $"http://127.0.0.1:{server.Output.WaitFor(lines => lines.Count > 0)[0].Split(' ')[^1]}");
    }

    public static RankedProfile Made(string identifier) => new()
    {
        PluginIdentifier = identifier,
        Pairs = [new() { KnobParameterUniqueId = "2", Rank = 1 }, new() { KnobParameterUniqueId = "0", Rank = 0, ButtonParameterUniqueId = "1" },
                 new() { KnobParameterUniqueId = "1", Rank = 1 }]
    };

    [Fact]
    public async Task An_uploaded_profile_is_fetched_back_into_the_local_mirror_sorted_and_deduplicated()
    {
        var (server, url) = Start("stubs/cloud/server.py");
        // Disposing the child kills the server process when the test ends, pass or fail.
        using var _ = server;
        using var temp = new TempDatabase();
        var mirror = new SqliteRankedProfileRepository(temp.Factory);
        var client = new IxleNorCloudClient(url, mirror, new HttpClient());

        await client.UpsertAsync(Made("A1B2"));
        await client.FetchAsync("A1B2");

        var stored = await mirror.GetByPluginIdentifierAsync("A1B2");
        // Of the three uploaded pairs the mirror keeps two, ordered by rank: knob "0" with button
        // "1" at rank 0, then knob "2" at rank 1. The pair with knob "1" is absent, while "1"
        // survives as the button of knob "0".
        Assert.Equal([("0", "1", 0), ("2", null, 1)], stored!.Pairs.Select(p => (p.KnobParameterUniqueId, p.ButtonParameterUniqueId, p.Rank)));
    }

    [Fact]
    public async Task A_missing_profile_is_null_and_leaves_the_mirror_while_another_error_throws()
    {
        var (cloud, cloudUrl) = Start("stubs/cloud/server.py");
        var (model, modelUrl) = Start("stubs/openai/server.py");
        using var _ = cloud;
        using var __ = model;
        using var temp = new TempDatabase();
        var mirror = new SqliteRankedProfileRepository(temp.Factory);
        await mirror.UpsertAsync(new RankedProfile { PluginIdentifier = "A1B2", Pairs = [new() { KnobParameterUniqueId = "0" }] });

        Assert.Null(await new IxleNorCloudClient(cloudUrl, mirror, new HttpClient()).FetchAsync("A1B2"));
        // The row seeded above had one pair and still has exactly one after the null fetch.
        Assert.Single((await mirror.GetByPluginIdentifierAsync("A1B2"))!.Pairs);
        await Assert.ThrowsAsync<HttpRequestException>(() => new IxleNorCloudClient(modelUrl, mirror, new HttpClient()).FetchAsync("A1B2"));
    }
}
