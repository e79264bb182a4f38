using System;
using System.Collections.Generic;
using System.Linq;
using IxleNor.Core.Garrotia;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Profiles;

/// <summary>
/// Removes repeated pages (same name and mappings), so paging never lands twice on one apparent page.
/// </summary>
public static class DuplicateProfilePages
{
    /// <summary>The pages in order, without any page that repeats an earlier one's name and mappings.</summary>
    public static List<ProfilePage> Removed(IEnumerable<ProfilePage> pages)
    {
        // Tuple equality over name and signature; HashSet.Add returns false for a repeat, so the
        // first occurrence wins.
        var seen = new HashSet<(string Name, string Signature)>();
        return pages.Where(page => seen.Add((page.PageName, MappingsSignature(page)))).ToList();
    }

    /// <summary>The pages in order, without any page that repeats an earlier one's name, knobs and buttons.</summary>
    public static GarrotiaPage[] Removed(IEnumerable<GarrotiaPage> pages)
    {
        var kept = new List<GarrotiaPage>();
        foreach (var page in pages)
        {
            // Quadratic scan; record equality on GarrotiaPage would compare arrays by reference,
            // hence SamePage.
            if (!kept.Any(earlier => SamePage(earlier, page)))
                kept.Add(page);
        }
        return kept.ToArray();
    }

    private static string MappingsSignature(ProfilePage page)
        => string.Join('\n', page.ParameterMappings
            .OrderBy(pm => pm.DeviceIndex).ThenBy(pm => pm.ParameterId)
            .Select(MappingSignature));

    private static string MappingSignature(ParameterMapping pm)
        => $"{pm.DeviceIndex}|{pm.ParameterId}|{pm.ControlType}|{pm.ControlBehaviorType}|{pm.Steps}|{pm.MinValue}|{pm.MaxValue}";

    private static bool SamePage(GarrotiaPage a, GarrotiaPage b)
        => a.Name == b.Name
           && a.Params.SequenceEqual(b.Params)
           && a.Buttons.SequenceEqual(b.Buttons);
}
