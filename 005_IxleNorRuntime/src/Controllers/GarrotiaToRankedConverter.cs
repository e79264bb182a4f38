using System.Linq;
using IxleNor.Core.Cloud;
using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Controllers;

/// <summary>
/// Converts a Garrotia-imported IDX Profile back into a RankedProfile.
/// Pairs knob (Knob) + button (Button) mappings by shared DeviceIndex.
/// </summary>
public static class GarrotiaToRankedConverter
{
    /// <summary>
    /// Builds a RankedProfile from an imported IDX profile.
    /// Core rules:
    ///   - Knob    = Knob mapping
    ///   - Button  = Button mapping with same DeviceIndex (optional)
    ///   - Rank    = order of appearance by page then DeviceIndex, starting at 0
    /// </summary>
    public static RankedProfile Convert(string pluginIdentifier, Profile garrotiaProfile,
                                         IReadOnlyList<Parameter> parameters)
    {
        // ToDictionary throws on duplicate parameter Ids.
        var paramById = parameters.ToDictionary(p => p.Id, p => p.UniqueId);

        // Each page is one hardware slot. Within a page, pair Knob with Button
        // that share the same DeviceIndex.
        List<RankedParameterPair> pairs = garrotiaProfile.ProfilePages
            .OrderBy(p => p.PageIndex)
            .SelectMany(p =>
            {
                // Mappings on different pages can share a DeviceIndex, so grouping is per page;
                // each group becomes at most one pair.
                return p.ParameterMappings
                    .GroupBy(m => m.DeviceIndex)
                    .OrderBy(g => g.Key)
                    .Select(g => BuildPair(g, paramById));
            })
            .Where(pair => pair is not null)
            .DistinctBy(pair => pair!.KnobParameterUniqueId)
            .Select((pair, rank) =>
            {
                // Ranks are assigned after nulls and duplicate knobs are removed, so they stay
                // contiguous from 0.
                pair!.Rank = rank;
                return pair;
            })
            .ToList();

        // FetchedAt records conversion time, not when the catalogue data was fetched.
        return new RankedProfile
        {
            PluginIdentifier = pluginIdentifier,
            FetchedAt = DateTime.UtcNow,
            Pairs = pairs,
        };
    }

    /// <summary>
    /// Constructs a RankedParameterPair from one hardware slot (group of mappings sharing a DeviceIndex).
    /// Returns null if no Knob mapping is found — slots with only buttons are skipped.
    /// </summary>
    private static RankedParameterPair? BuildPair(IGrouping<int, ParameterMapping> slot,
        Dictionary<int, string> paramById)
    {
        // If a slot holds several Knob mappings, only the first becomes the knob.
        ParameterMapping? knob = slot.FirstOrDefault(m => m.ControlType == ControlType.Knob);
        ParameterMapping? button = slot.FirstOrDefault(m => m.ControlType is ControlType.Button);

        if (knob is null)
        {
            return null;
        }

        // A knob whose parameter Id is not in the list drops the whole pair, including its button.
        if (!paramById.TryGetValue(knob.ParameterId, out string? knobUid))
        {
            return null;
        }

        string? buttonUid = null;
        // An unresolved button only loses the button; the knob pair is still kept.
        if (button is not null && paramById.TryGetValue(button.ParameterId, out string? resolved))
        {
            buttonUid = resolved;
        }

        return new RankedParameterPair
        {
            KnobParameterUniqueId = knobUid,
            ButtonParameterUniqueId = buttonUid,
        };
    }
}
