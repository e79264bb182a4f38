using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Profiles;

/// <summary>
/// The order a profile presents its parameters in: page by page, in the order
/// those pages are laid out, and within each page by the device slot every
/// control is bound to. AI proposes mappings in whatever order it drew them,
/// and AI generated pages in particular often are not laid out in device slot
/// order, so neither the map commands nor the LED assignment can rely on
/// ParameterMappings being in order.
/// </summary>
public static class ProfileParameterOrder
{
    public static List<Parameter> Select(
        IEnumerable<ProfilePage> pages, IReadOnlyDictionary<int, Parameter> parameterById)
    {
        List<Parameter> ordered = new();
        HashSet<int> seen = new();

        // Pages go by PageIndex, and mappings within a page go by DeviceIndex. OrderBy is stable,
        // so ties keep their stored order.
        foreach (ParameterMapping mapping in pages.OrderBy(page => page.PageIndex)
            .SelectMany(page => page.ParameterMappings.Where(Assigned).OrderBy(mapping => mapping.DeviceIndex)))
        {
            Parameter? parameter = Resolve(mapping, parameterById);
            // First occurrence wins. A parameter mapped on several pages appears once, at its
            // earliest position. Mappings that resolve to nothing are skipped.
            if (parameter is not null && seen.Add(parameter.Id))
            {
                ordered.Add(parameter);
            }
        }

        return ordered;
    }

    private static bool Assigned(ParameterMapping mapping)
    {
        // Bypass mappings and negative DeviceIndex values count as unbound.
        return mapping.ControlType != ControlType.Bypass && mapping.DeviceIndex >= 0;
    }

    private static Parameter? Resolve(ParameterMapping mapping, IReadOnlyDictionary<int, Parameter> parameterById)
    {
        // A loaded navigation is preferred; otherwise the parameter is looked up by ParameterId.
        return mapping.Parameter ?? parameterById.GetValueOrDefault(mapping.ParameterId);
    }
}
