using System.Linq;
using IxleNor.Core.Cloud;
using IxleNor.Core.Controllers;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Controllers;

/// <summary>
/// Assigns cloud-ranked parameters to a controller's layout slots.
/// Fetches the RankedProfile for a plugin identifier, picks the top N params
/// (where N = controller parameter count), and returns TranslatedProfileSlots ready to persist.
/// </summary>
public class RankedSlotAssignmentService
{
    private IRankedProfileRepository rankedRepo;

    public RankedSlotAssignmentService(IRankedProfileRepository rankedRepo)
    {
        this.rankedRepo = rankedRepo;
    }

    /// <summary>
    /// Assigns ranked parameters to layout slots by absolute slot order.
    /// Pairs are taken in rank order, one per knob parameter, up to the layout's
    /// total parameter count; pairs whose knob parameter is unknown leave their slot empty.
    /// </summary>
    public IReadOnlyList<TranslatedProfileSlot> Assign(RankedProfile ranked,
        ControllerLayout layout, IReadOnlyList<Parameter> parameters)
    {
        // ToDictionary throws if two parameters share a UniqueId.
        var parametersByUid = parameters.ToDictionary(p => p.UniqueId);
        var result = new List<TranslatedProfileSlot>();

        // The total parameter cap of the layout comes from the grid resolver.
        int resolvedTotal = GridResolver.Resolve(layout).TotalParams;
        // The cap is also bounded by the pair count, so a short ranking yields fewer slots.
        int totalSlots = Math.Min(resolvedTotal, ranked.Pairs.Count);

        // DistinctBy keeps the lowest-ranked pair per knob, since it runs after ordering.
        var topPairs = ranked.Pairs
            .OrderBy(p => p.Rank)
            .DistinctBy(p => p.KnobParameterUniqueId)
            .Take(totalSlots)
            .ToList();

        // AbsoluteIndex follows rank position, so a skipped pair leaves a hole rather than
        // shifting later pairs up.
        for (int absoluteIndex = 0; absoluteIndex < topPairs.Count; absoluteIndex++)
        {
            RankedParameterPair pair = topPairs[absoluteIndex];

            if (!parametersByUid.TryGetValue(pair.KnobParameterUniqueId, out Parameter? param))
            {
                continue;
            }

            result.Add(new TranslatedProfileSlot
            {
                AbsoluteIndex = absoluteIndex,
                ParameterId = param.Id,
            });
        }

        return result;
    }

    public async Task<IReadOnlyList<TranslatedProfileSlot>?> AssignAsync(
        string pluginIdentifier, ControllerLayout layout,
        IReadOnlyList<Parameter> parameters, CancellationToken ct = default)
    {
        RankedProfile? ranked = await rankedRepo.GetByPluginIdentifierAsync(pluginIdentifier, ct);
        // Null here means no ranking exists; an empty list from Assign means ranked pairs existed
        // but none matched.
        if (ranked is null || ranked.Pairs.Count == 0)
        {
            return null;
        }

        return Assign(ranked, layout, parameters);
    }
}
