using System.Linq;
using IxleNor.Core.Controllers;
using IxleNor.Core.Parameters;

namespace IxleNor.Runtime.Controllers;

using IxleNor.Core.Profiles;

public static class ProfileTranslator
{
    // Garrotia.ai publishes every plugin as a 2x6 (12-knob) page layout. All controller
    // remapping math flows from the source-of-truth layout below.
    private const int GarrotiaRows = 2;
    private const int GarrotiaColumns = 6;
    /// <summary>
    /// 2 × 6 gives 12 slots per catalogue page; all position arithmetic below divides by this.
    /// </summary>
    private const int GarrotiaSlotsPerPage = GarrotiaRows * GarrotiaColumns;

    /// <summary>
    /// Builds a row-major grid; e.g. 2 rows × 4 columns gives offsets 0..7, with (1,2) at 1*4+2 =
    /// 6.
    /// </summary>
    public static ControllerLayout Translate(int targetRows, int targetColumns)
    {
        var slots = new List<ControllerLayoutSlot>();

        for (int row = 0; row < targetRows; row++)
        {
            for (int column = 0; column < targetColumns; column++)
            {
                slots.Add(new ControllerLayoutSlot
                {
                    Row        = row,
                    Column     = column,
                    SlotOffset = row * targetColumns + column,
                });
            }
        }

        return new ControllerLayout
        {
            Rows    = targetRows,
            Columns = targetColumns,
            Slots   = slots,
        };
    }

    /// <summary>
    /// Resolves the IDX parameter for a controller slot at a given controller page.
    /// The absolute position (controllerPage * slotsPerPage + slot offset) is split into
    /// a Garrotia page and a position within that page's mappings ordered by DeviceIndex.
    /// Returns null when the slot is empty for the current controller page.
    /// </summary>
    public static int? ResolveParameterIndex(ControllerLayoutSlot slot, int controllerPage,
                                             int slotsPerPage, Profile profile)
    {
        // Slots without an offset never show a parameter.
        if (slot.SlotOffset is not int localOffset)
        {
            return null;
        }

        // Absolute position in the full parameter list
        int absolutePosition = controllerPage * slotsPerPage + localOffset;

        // E.g. page 2 with 8 slots per page and offset 3 gives position 19: catalogue page 1,
        // index 7.
        int garrotiaPageAbs = absolutePosition / GarrotiaSlotsPerPage;
        int deviceIndex = absolutePosition % GarrotiaSlotsPerPage;

        // Pages are indexed by sorted position, not by PageIndex value, so gaps in PageIndex do
        // not create empty pages.
        List<ProfilePage>? pages = profile.ProfilePages?.OrderBy(p => p.PageIndex).ToList();
        if (pages is null || garrotiaPageAbs >= pages.Count)
        {
            return null;
        }

        List<ParameterMapping> mappings = pages[garrotiaPageAbs].ParameterMappings
            .OrderBy(m => m.DeviceIndex)
            .ToList();

        // The index is a position in the sorted list, not the stored DeviceIndex; pages with
        // dropped mappings shift later parameters down.
        if (deviceIndex >= mappings.Count)
        {
            return null;
        }

        return mappings[deviceIndex].ParameterId;
    }

    /// <summary>
    /// Returns how many controller pages are needed to show all Garrotia parameters
    /// when the controller has fewer knobs per page than GarrotiaSlotsPerPage.
    /// </summary>
    public static int PageCount(Profile profile, int slotsPerPage)
    {
        int total = profile.ProfilePages?.Sum(p => p.ParameterMappings.Count) ?? 0;
        // E.g. 20 mappings on 8 slots per page gives 3 pages. slotsPerPage must be non-zero.
        return total == 0 ? 0 : (int)Math.Ceiling((double)total / slotsPerPage);
    }
}
