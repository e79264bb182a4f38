using IxleNor.Core.Controllers;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Controllers;

/// <summary>
/// Scans profile pages by PageIndex then DeviceIndex; assigns ParameterId sequentially.
/// Sufficient for linear controllers. Override for custom mappings.
/// </summary>
public class LinearProfileTranslationStrategy : IProfileTranslationStrategy
{
    /// <summary>
    /// Output holds at most one page of slots; parameters beyond slotsPerPage are dropped.
    /// </summary>
    public TranslatedProfile Translate(Profile profile, ControllerLayout layout)
    {
        // Layout may come from cloud DB with SlotsPerPage=0; fall back to Rows * Columns
        int slotsPerPage = layout.SlotsPerPage > 0 ? layout.SlotsPerPage : layout.Rows * layout.Columns;

        // Distinct keeps the first occurrence, so a parameter mapped on several pages takes its
        // earliest position. Null pages give an empty slot list.
        List<int>? orderedParamIds = profile.ProfilePages
            ?.OrderBy(p => p.PageIndex)
            .SelectMany(p => p.ParameterMappings.OrderBy(m => m.DeviceIndex))
            .Select(m => m.ParameterId)
            .Distinct()
            .Take(slotsPerPage)
            .ToList();

        List<TranslatedProfileSlot>? slots = orderedParamIds
            ?.Select((parameterId, index) => new TranslatedProfileSlot
            {
                AbsoluteIndex = index,
                ParameterId   = parameterId,
            })
            .ToList();

        return new TranslatedProfile
        {
            ProfileId        = profile.Id,
            ControllerLayoutId = layout.Id,
            Slots            = slots ?? new List<TranslatedProfileSlot>(),
        };
    }
}
