using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using IxleNor.Core.Cloud;

namespace IxleNor.Runtime.Cloud;

/// <summary>
/// Fetches ranked profiles from the cloud, normalizes their pair order and mirrors each fetched
/// profile into the local repository.
/// </summary>
public class IxleNorCloudClient : ICloudProfileService
{
    private readonly string _baseUrl;
    private readonly IRankedProfileRepository _repository;
    private readonly HttpClient _httpClient;

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public IxleNorCloudClient(
        string baseUrl,
        IRankedProfileRepository repository,
        HttpClient httpClient)
    {
        _baseUrl = baseUrl;
        _repository = repository;
        _httpClient = httpClient;
    }

    public async Task<RankedProfile?> FetchAsync(string pluginIdentifier, CancellationToken ct = default)
    {
        var url = $"{_baseUrl}/ranked-profiles?identifier={Uri.EscapeDataString(pluginIdentifier)}";
        using var response = await _httpClient.GetAsync(url, ct);

        // A missing profile is an expected outcome and yields null; any other non-success status
        // throws.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct);
        var profile = JsonSerializer.Deserialize<RankedProfile>(json, JsonOptions);

        if (profile is null)
        {
            return null;
        }

        // The identifier is taken from the request, so the cached profile is keyed by what was
        // asked for whatever the payload holds.
        profile.PluginIdentifier = pluginIdentifier;
        profile.FetchedAt = DateTime.UtcNow;
        profile.Pairs = SortAndValidatePairs(profile.Pairs, pluginIdentifier);

        // Only fetched, sorted profiles reach the repository; a null result leaves the cache
        // untouched.
        await _repository.UpsertAsync(profile, ct);

        return profile;
    }

    public async Task UpsertAsync(RankedProfile profile, CancellationToken ct = default)
    {
        try
        {
            var url = $"{_baseUrl}/ranked-profiles";
            var json = JsonSerializer.Serialize(profile, JsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await _httpClient.PutAsync(url, content, ct);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Console.WriteLine($"Warning: Failed to upload ranked profile for '{profile.PluginIdentifier}': {ex.Message}");
        }
    }

    /// <summary>
    /// Returns pairs ascending by rank, one per rank, and only warns about gaps. Ranks 0, 2, 2, 3
    /// give 0, 2, 3 with rank 1 reported missing.
    /// </summary>
    private static ICollection<RankedParameterPair> SortAndValidatePairs(
        ICollection<RankedParameterPair> pairs,
        string pluginIdentifier)
    {
        var sorted = pairs.OrderBy(p => p.Rank).ToList();

        var duplicateRanks = sorted.Select(p => p.Rank).GroupBy(r => r).Where(g => g.Count() > 1).Select(g => g.Key).ToList();

        if (duplicateRanks.Count > 0)
        {
            Console.WriteLine($"Warning: Cloud profile for '{pluginIdentifier}' has duplicate ranks: {string.Join(", ", duplicateRanks)}. Keeping first occurrence.");
            // OrderBy is stable, so the pair kept for a duplicate rank is the first one in the
            // incoming order.
            sorted = sorted.DistinctBy(p => p.Rank).ToList();
        }

        var deduplicatedRanks = sorted.Select(p => p.Rank).ToHashSet();
        var maxRank = deduplicatedRanks.Count > 0 ? deduplicatedRanks.Max() : 0;
        // Ranks are expected to start at zero; the range stops before the maximum, which is itself
        // present.
        var missingRanks = Enumerable.Range(0, maxRank).Where(i => !deduplicatedRanks.Contains(i)).ToList();

        if (missingRanks.Count > 0)
        {
            Console.WriteLine($"Warning: Cloud profile for '{pluginIdentifier}' has gaps in ranks: {string.Join(", ", missingRanks)}");
        }

        return sorted;
    }
}
