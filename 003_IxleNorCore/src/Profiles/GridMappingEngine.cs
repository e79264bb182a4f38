using System.Text.RegularExpressions;

namespace IxleNor.Core.Profiles;

/// <summary>
/// A fully mapped grid page. Unlike <see cref="KnobPage"/>, the length is never inferred —
/// it is always exactly the device's grid width, with unused slots <c>null</c>.
/// <para>
/// <paramref name="SourcePage"/> is the index of the Garrotia profile page this grid page came
/// from. It lets two grids drawn from the same Garrotia page share one cached render.
/// </para>
/// </summary>
public readonly record struct GridPage(
	string Name,
	ProfileKnob?[] Slots,
	int SourcePage,
	bool IsContinuation = false);

public static class GridMappingEngine
{
	private const int CanonicalWidth = 8;
	private const int GarrotiaRowLength = 6;

	private static readonly int[] AllGarrotiaSlots = Enumerable.Range(0, 12).ToArray();

	/// <summary>
	/// Source-slot positions of the first Garrotia page that make up the main 1×8 page;
	/// the overflow arrays list the remaining positions of that page.
	/// </summary>
	private static readonly int[] MainStandard = [0, 1, 2, 3, 4, 5, 6, 11];
	private static readonly int[] OverflowStandard = [7, 8, 9, 10];
	private static readonly int[] MainChannelStrip = [7, 8, 9, 10, 0, 5, 6, 11];
	private static readonly int[] OverflowChannelStrip = [1, 2, 3, 4];
	private static readonly int[] MainStereo = [0, 6, 1, 7, 2, 8, 5, 11];
	private static readonly int[] OverflowStereo = [3, 9, 4, 10];

	/// <summary>Computes the mapped grid pages for a device that offers
	/// <paramref name="slotsPerPage"/> encoder slots per page.
	/// <paramref name="category"/> picks the occupancy table used when the layout has to be
	/// derived for a 1×8 grid.</summary>
	public static IReadOnlyList<GridPage> Compute(
		IReadOnlyList<KnobPage> garrotiaPages,
		int slotsPerPage,
		MappingCategory category = MappingCategory.Standard)
	{
		// Nothing to map for an empty layout or a device without slots.
		if (garrotiaPages.Count == 0 || slotsPerPage <= 0)
		{
			return [];
		}

		// The device holds whole Garrotia pages: pack them side by side.
		if (slotsPerPage % 12 == 0)
		{
			// For example, 24 slots hold two 12-slot Garrotia pages per grid page.
			return Pack(AsGarrotiaLaidOut(garrotiaPages), slotsPerPage / 12);
		}

		// 1×6 device: fold each Garrotia page in half.
		if (slotsPerPage == GarrotiaRowLength)
		{
			// Each 12-slot page becomes up to two 6-slot pages.
			return Fold(AsGarrotiaLaidOut(garrotiaPages), GarrotiaRowLength);
		}

		// Any other width: derive the 1×8 layout, then fit it to the device.
		var derived = Derive1x8Pages(garrotiaPages, category);

		return FitToGrid(derived, slotsPerPage);
	}

	/// <summary>
	/// Splits each page into runs of <paramref name="slotsPerPage"/> slots, skipping runs
	/// without any knob. A page with no knobs at all still yields one empty grid page.
	/// </summary>
	public static IReadOnlyList<GridPage> Split(IReadOnlyList<KnobPage> pages, int slotsPerPage)
	{
		if (slotsPerPage <= 0)
		{
			return [];
		}

		var split = new List<GridPage>();

		for (var page = 0; page < pages.Count; page++)
		{
			// The last chunk may be shorter than slotsPerPage. Resize pads it back out to full
			// length.
			var runs = pages[page].Knobs.Chunk(slotsPerPage).Where(run => run.Any(k => k.HasValue)).ToList();

			if (runs.Count == 0)
			{
				split.Add(new GridPage(pages[page].Name, new ProfileKnob?[slotsPerPage], page));
				continue;
			}

			for (var i = 0; i < runs.Count; i++)
			{
				var name = i == 0 ? pages[page].Name : $"{pages[page].Name} {i + 1}";
				split.Add(new GridPage(name, Resize(runs[i], slotsPerPage), page, IsContinuation: i > 0));
			}
		}

		return split;
	}

	/// <summary>Garrotia laid out exactly as the .dlp has it — each KnobPage is one grid page.</summary>
	private static List<GridPage> AsGarrotiaLaidOut(IReadOnlyList<KnobPage> garrotiaPages)
		=> garrotiaPages.Select(
			(page, i) => new GridPage(page.Name, Select(page, AllGarrotiaSlots), i)).ToList();

	/// <summary>
	/// Derives the 1×8 mapping of a 1×12 Garrotia layout. The first Garrotia page becomes the
	/// Main page; its remaining slots and all slots of the later pages follow in runs of
	/// 8 per grid page, with runs that hold no knob left out.
	/// </summary>
	private static List<GridPage> Derive1x8Pages(IReadOnlyList<KnobPage> garrotiaPages, MappingCategory category)
	{
		var (mainStandard, overflowStandard) = category switch
		{
			MappingCategory.ChannelStrip => (MainChannelStrip, OverflowChannelStrip),
			MappingCategory.StereoEffect => (MainStereo, OverflowStereo),
			_ => (MainStandard, OverflowStandard),
		};
		// This indexes page 0 without a check. Compute returns early on an empty list, so that
		// page always exists here.
		var pages = new List<GridPage> { new("Main", Select(garrotiaPages[0], mainStandard), 0) };

		var contested = Select(garrotiaPages[0], overflowStandard).Select(slot => (slot, page: 0)).ToList();

		for (var page = 1; page < garrotiaPages.Count; page++)
		{
			contested.AddRange(Select(garrotiaPages[page], AllGarrotiaSlots).Select(slot => (slot, page)));
		}

		// Overflow knobs from page 0 come first, then all 12 slots of each later page, cut into
		// runs of 8. For example, 4 overflow slots plus one later page give 16 slots, which is two
		// runs.
		for (var i = 0; i < contested.Count; i += CanonicalWidth)
		{
			var run = contested.Skip(i).Take(CanonicalWidth).ToList();
			var filled = run.Where(s => s.slot.HasValue).ToList();

			if (filled.Count == 0)
			{
				continue;
			}

			var slots = Resize(run.Select(s => s.slot).ToArray(), CanonicalWidth);

			// A Garrotia page not shown yet names the run; otherwise the run continues
			// a page that is already shown.
			var sharedPage = filled.Select(s => s.page).Where(p => pages.All(g => g.SourcePage != p)).ToList();

			pages.Add(sharedPage.Count > 0
				? new GridPage(PageName(sharedPage[^1]), slots, sharedPage[^1])
				: new GridPage(PageName(filled[0].page) + " 2", slots, filled[0].page, IsContinuation: true));
		}

		return pages;

		// The first Garrotia page is always shown as Main.
		string PageName(int page) => page == 0 ? "Main" : garrotiaPages[page].Name;
	}

	/// <summary>
	/// An index past the end of a short Knobs array becomes null. This keeps every selection
	/// exactly the length of the index table.
	/// </summary>
	private static ProfileKnob?[] Select(KnobPage page, int[] indices)
		=> indices.Select(i => i < page.Knobs.Length ? page.Knobs[i] : null).ToArray();

	/// <summary>Adapts a 1×8 grid to the device's real slot count.</summary>
	private static IReadOnlyList<GridPage> FitToGrid(List<GridPage> pages, int slotsPerPage)
	{
		if (slotsPerPage == CanonicalWidth)
		{
			return pages;
		}

		if (slotsPerPage > CanonicalWidth)
		{
			return slotsPerPage % CanonicalWidth == 0
				? Pack(pages, slotsPerPage / CanonicalWidth)
				: pages.Select(p => p with { Slots = Resize(p.Slots, slotsPerPage) }).ToList();
		}

		// Widths below 8 split each page. Width 4 turns one 8-slot page into up to two pages.
		return Fold(pages, slotsPerPage);
	}

	/// <summary><paramref name="groupSize"/> pages carry one grid block.</summary>
	private static List<GridPage> Pack(IReadOnlyList<GridPage> pages, int groupSize)
	{
		var packed = new List<GridPage>();

		for (var start = 0; start < pages.Count; start += groupSize)
		{
			var group = pages.Skip(start).Take(groupSize).ToList();
			// Render identity keeps continuation-only groups distinct from their source Garrotia page.
			var source = group.Any(p => !p.IsContinuation) ? group.First(p => !p.IsContinuation) : group[0];
			var slots = group.SelectMany(p => p.Slots).ToArray();

			// The target length comes from the first page of the group. The last group may be
			// short and is padded. For example, 3 pages of 8 packed in twos give a final 8-slot
			// group padded to 16.
			packed.Add(new GridPage(JoinedName(group), Resize(slots, groupSize * group[0].Slots.Length), source.SourcePage));
		}

		return packed;
	}

	/// <summary>
	/// Joined grid-face name for a packed group. Multiple distinct Garrotia pages
	/// stay as <c>Main + Page 3</c>. Contiguous numbered pages compress to a
	/// range when more than two pages share the group.
	/// </summary>
	private static string JoinedName(IReadOnlyList<GridPage> group)
	{
		// Only neighbouring pages with the same SourcePage are merged. The same source appearing
		// again further on is listed again.
		var distinct = group
			.Where((page, i) => i == 0 || page.SourcePage != group[i - 1].SourcePage)
			.Select(page => page.Name)
			.ToList();

		if (distinct.Count == 1)
		{
			return distinct[0];
		}

		var numbered = distinct.Select(name => NumberedPage.Match(name)).ToList();

		// A range is used only for three or more names, all "Page N", each one greater than the
		// last. "Page 2", "Page 3", "Page 4" becomes "Page 2–4". Two pages stay joined with " + ".
		if (distinct.Count > 2
			&& numbered.All(m => m.Success)
			&& numbered.Zip(numbered.Skip(1), (a, b) => (int.Parse(a.Groups[1].Value), int.Parse(b.Groups[1].Value)))
				.All(pair => pair.Item2 == pair.Item1 + 1))
		{
			return "Page " + numbered[0].Groups[1].Value + "–" + numbered[^1].Groups[1].Value;
		}

		return string.Join(" + ", distinct);
	}

	private static readonly Regex NumberedPage = new("^Page (\\d+)$", RegexOptions.Compiled);

	/// <summary>Each page fans out across several grid pages of <paramref name="slotsPerPage"/> slots.</summary>
	private static List<GridPage> Fold(IReadOnlyList<GridPage> pages, int slotsPerPage)
	{
		var folded = new List<GridPage>();

		foreach (var page in pages)
		{
			var offset = 0;

			for (var start = 0; start < page.Slots.Length; start += slotsPerPage)
			{
				var slice = page.Slots.Skip(start).Take(slotsPerPage).ToArray();

				// All-null slices are dropped. Unlike Split, a page with no knobs yields no grid
				// page at all here.
				if (slice.All(s => s == null))
				{
					continue;
				}

				// The offset counts only the slices that were kept, so suffixes stay consecutive
				// even after skipped slices.
				var name = offset == 0 ? page.Name : page.Name + " " + (offset + 1);
				folded.Add(new GridPage(name, Resize(slice, slotsPerPage), page.SourcePage,
					page.IsContinuation || offset > 0));
				offset++;
			}
		}

		return folded;
	}

	/// <summary>Pads then truncates so every grid page is exactly <paramref name="length"/> long.</summary>
	private static ProfileKnob?[] Resize(ProfileKnob?[] slots, int length)
	{
		if (slots.Length == length)
		{
			// The input array itself is returned, not a copy. Callers share it with the source.
			return slots;
		}

		if (slots.Length > length)
		{
			return slots[..length];
		}

		return [.. slots, .. new ProfileKnob?[length - slots.Length]];
	}
}
