using System;
using System.Linq;
using IxleNor.Core.Daw;
using IxleNor.Core.Garrotia;

namespace IxleNor.Core.Controllers;

/// <summary>
/// Track-detail page and its slot-to-mixer mapping.
/// </summary>
public static class ControllerTrackLayout
{
    public const int SendCount = 6;
    public const string PageName = "Track view";

    /// <summary>Slots by importance, the order they are laid in.</summary>
    private static readonly MixerSlot[] ByImportance =
    [
        new(MixerTarget.Volume, 0),
        new(MixerTarget.Pan, 0),
        .. Enumerable.Range(0, SendCount).Select(i => new MixerSlot(MixerTarget.Send, i)),
        new(MixerTarget.MainVolume, 0),
    ];

    /// <summary>The page for a given controller width.</summary>
    /// <param name="slotCount">Device slots.</param>
    /// <returns>Parameter per slot; null means empty.</returns>
    public static MixerSlot?[] For(int slotCount)
    {
        if (slotCount <= 0) return [];

        var slots = new MixerSlot?[slotCount];
        // Widths beyond the nine ranked entries leave the extra slots null. A width of 4, for
        // example, gives Volume, Pan, Send 0 and Send 1.
        for (var i = 0; i < slotCount && i < ByImportance.Length; i++) slots[i] = ByImportance[i];
        return slots;
    }

    /// <summary>
    /// The mixer slot behind an index on the page <see cref="For"/> returns;
    /// null when the index is past what the page offers.
    /// </summary>
    public static MixerSlot? SlotAt(int slotIndex, int slotCount) =>
        (uint)slotIndex < (uint)Math.Min(slotCount, ByImportance.Length)
            ? ByImportance[slotIndex]
            : null;
}
