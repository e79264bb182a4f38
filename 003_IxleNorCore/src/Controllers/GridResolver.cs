namespace IxleNor.Core.Controllers;

/// <summary>
/// Resolved grid arrangement of building blocks on the device.
/// </summary>
public record GridResolution(BuildingBlock Block, int BlocksPerPage, int PagesPerBlock)
{
    /// <summary>
    /// Block size times blocks on one page, e.g. Garrotia (12) with 2 blocks gives 24; PagesPerBlock
    /// is not included.
    /// </summary>
    public int TotalParams => (int)Block * BlocksPerPage;
}

/// <summary>
/// Computes the factor pair (BlocksPerPage, PagesPerBlock) used to partition a layout's
/// knob-capable slots into Garrotia (12-slot) and Row8 (8-slot) building blocks.
/// </summary>
public static class GridResolver
{
    /// <summary>Resolve the grid arrangement for a layout's knob-capable parameter slots.</summary>
    public static GridResolution Resolve(ControllerLayout layout)
    {
        var paramsPerPage = layout.KnobSlotsPerPage;

        if (paramsPerPage <= 0)
        {
            throw new ArgumentException(
                "Layout has no knob-capable parameter slots. Ensure at least one slot has a non-null SlotOffset and a Knob or Encoder SlotType.",
                nameof(layout));
        }

        // Checks run in order, so 24 slots resolve to two Garrotia blocks before Row8 is tried.
        if (paramsPerPage % 12 == 0)
        {
            return new GridResolution(BuildingBlock.Garrotia, paramsPerPage / 12, 1);
        }

        if (paramsPerPage % 8 == 0)
        {
            return new GridResolution(BuildingBlock.Row8, paramsPerPage / 8, 1);
        }

        // Fewer than 8 slots that divide 8 spread one Row8 block over pages, e.g. 4 slots gives 2
        // pages.
        if (8 % paramsPerPage == 0)
        {
            return new GridResolution(BuildingBlock.Row8, 1, 8 / paramsPerPage);
        }

        if (12 % paramsPerPage == 0)
        {
            return new GridResolution(BuildingBlock.Garrotia, 1, 12 / paramsPerPage);
        }

        // No exact fit: the remainder is left unused, e.g. 20 slots gives two Row8 blocks and 4
        // spare.
        if (paramsPerPage >= 8)
        {
            var blocksPerPage = paramsPerPage / 8;
            return new GridResolution(BuildingBlock.Row8, blocksPerPage, 1);
        }

        // Ceiling division, e.g. 5 slots gives 2 pages per Row8 block.
        var pagesPerBlock = (8 + paramsPerPage - 1) / paramsPerPage;
        return new GridResolution(BuildingBlock.Row8, 1, pagesPerBlock);
    }
}
