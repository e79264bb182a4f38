using System;
using System.Collections.Generic;
using System.Linq;
using IxleNor.Core.Daw;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Controllers;

/// <summary>Runtime binding between live profiles and physical controls.</summary>
public sealed class ControllerSession
{
    /// <summary>
    /// Used whenever a requested slot count is zero or negative, so the width is always at least
    /// one.
    /// </summary>
    public const int DefaultSlotCount = 8;

    /// <summary>
    /// Read by handlers without the lock. Only pages fitted after a change take the new width;
    /// loaded pages keep the width they had.
    /// </summary>
    private volatile int _slotCount;
    private ParamRef?[][] _pages = [];
    private string[] _pageNames = [];
    private int[] _sourcePages = [];
    /// <summary>
    /// Swapped whole and never changed in place, so a handler reading it once sees one page from
    /// start to end.
    /// </summary>
    private volatile ParamRef?[] _activePage = [];
    private volatile int _view;

    /// <summary>Number of physical slots exposed by configured controller.</summary>
    public int SlotCount => _slotCount;

    /// <summary>Parameter bindings for each switchable page.</summary>
    public IReadOnlyList<ParamRef?[]> Pages => _pages;

    /// <summary>Snapshot read by turn and press handlers.</summary>
    public ParamRef?[] ActivePage => _activePage;

    /// <summary>Zero-based page currently loaded for hardware controls.</summary>
    public int ActivePageIndex { get; private set; }

    /// <summary>View requested by shared Track key.</summary>
    public ControllerView View => (ControllerView)_view;

    /// <summary>Concrete track remembered while pinned.</summary>
    public DawTarget PinnedTarget { get; private set; }

    /// <summary>Select view and clear specific target unless view is pinned.</summary>
    /// <param name="view">View requested by controller UI.</param>
    /// <returns>Whether selected view or target changed.</returns>
    public bool SetView(ControllerView view) => SetView(view, DawTarget.Selected);

    /// <summary>Select view and remember target while pinned.</summary>
    /// <param name="view">View requested by controller UI.</param>
    /// <param name="target">Concrete track to keep selected while pinned.</param>
    /// <returns>Whether selected view or target changed.</returns>
    public bool SetView(ControllerView view, DawTarget target)
    {
        // Only the pinned view keeps a concrete target. Every other view resets it to the selected
        // track, so an earlier pin does not stay behind.
        var resolvedTarget = view == ControllerView.Pinned ? target : DawTarget.Selected;
        // Both view and target have to match before nothing is done. Re-pinning the same view to
        // another track still counts as a change.
        if (view == View && resolvedTarget.Equals(PinnedTarget)) return false;

        _view = (int)view;
        PinnedTarget = resolvedTarget;
        return true;
    }

    /// <summary>Set physical width used by subsequent authored and track pages.</summary>
    /// <param name="count">Requested size. Non-positive requests use the default size.</param>
    /// <returns>Whether the count changed.</returns>
    public bool SetSlotCount(int count)
    {
        var normalised = Normalise(count);
        if (normalised == _slotCount) return false;

        _slotCount = normalised;
        return true;
    }

    /// <summary>Replace authored pages with current controller width.</summary>
    /// <param name="pages">Authored pages that may be shorter or wider than hardware.</param>
    public void Fit(IReadOnlyList<GarrotiaPage> pages) =>
        FitPages(pages.Select(page => page.Params).ToList());

    /// <summary>Replace or reload pages with current controller width.</summary>
    /// <param name="pages">Pages that may be shorter or wider than hardware.</param>
    /// <param name="keepPage">Whether to preserve the active page index.</param>
    public void FitPages(IReadOnlyList<ParamRef?[]> pages, bool keepPage = false)
    {
        // Short pages are padded with null slots, and wide pages lose their trailing slots. For
        // example, a 10-slot page on 8 hardware slots keeps only slots 0 to 7.
        var fitted = pages.Select(page => Resize(page, _slotCount)).ToArray();
        if (keepPage) ReplacePages(fitted);
        else LoadPages(fitted);
    }

    /// <summary>Load fixed pages and make first page active.</summary>
    /// <param name="pages">Pages already matching this model's slot count.</param>
    public void LoadPages(ParamRef?[][] pages)
    {
        // The pages are copied, so the caller can later change its arrays without touching the
        // loaded pages.
        SetOneToOne(pages);
        ActivePageIndex = 0;
        _activePage = _pages.Length > 0 ? _pages[0] : [];
    }

    /// <summary>Replace pages and preserve active index when it remains valid.</summary>
    /// <param name="pages">Pages already matching this model's slot count.</param>
    public void ReplacePages(ParamRef?[][] pages)
    {
        SetOneToOne(pages);
        // An index that no longer exists leaves an empty active page. ActivePageIndex keeps the
        // old value and is not reset to 0.
        _activePage = _pages.Length > ActivePageIndex ? _pages[ActivePageIndex] : [];
    }

    /// <summary>
    /// Load a navigation plan. When <paramref name="keepPlace"/> is set and the
    /// active document page still has a column, stay there instead of
    /// returning to the first column.
    /// </summary>
    /// <param name="pages">The navigation plan.</param>
    /// <param name="keepPlace">Preserve the column for the same document page.</param>
    public void LoadGridPages(IReadOnlyList<GridPage> pages, bool keepPlace = false)
    {
        // This has to be read before _sourcePages is replaced, since the lookup uses the old plan.
        var previousPage = SourcePageOf(ActivePageIndex);

        // A null knob turns into a null slot. These pages are not resized to the slot count.
        _pages = [.. pages.Select(page => page.Slots
            .Select(knob => knob?.Param).ToArray())];
        _pageNames = [.. pages.Select(page => page.Name)];
        _sourcePages = [.. pages.Select(page => page.SourcePage)];

        // The first column of the earlier document page is found in the new plan. If it is not
        // found, the code falls back to column 0.
        if (keepPlace && SelectSourcePage(previousPage)) return;

        ActivePageIndex = 0;
        _activePage = _pages.Length > 0 ? _pages[0] : [];
    }

    /// <summary>Plan page titles, present only for plans built by LoadGridPages.</summary>
    public IReadOnlyList<string> PageNames => _pageNames;

    /// <summary>Document page behind a plan page (-1 when out of range).</summary>
    /// <param name="index">The plan column.</param>
    /// <returns>The document page index.</returns>
    public int SourcePageOf(int index) =>
        (uint)index < (uint)_sourcePages.Length ? _sourcePages[index] : -1;

    /// <summary>Jump to the first column of a document page.</summary>
    /// <param name="sourcePage">The document page to find.</param>
    /// <returns>Whether such a column exists.</returns>
    public bool SelectSourcePage(int sourcePage)
    {
        // Several plan columns can point to one document page. IndexOf picks the first of them.
        var index = Array.IndexOf(_sourcePages, sourcePage);
        return index >= 0 && SelectPage(index);
    }

    /// <summary>Switch pages in response to explicit user input.</summary>
    /// <param name="index">Zero-based identifier in the relevant collection.</param>
    /// <returns>Whether the page was selected.</returns>
    public bool SelectPage(int index)
    {
        // The unsigned cast rejects negative indices in the same compare as the upper bound.
        if ((uint)index >= (uint)_pages.Length) return false;
        ActivePageIndex = index;
        _activePage = _pages[index];
        return true;
    }

    /// <summary>Remove loaded controller pages.</summary>
    public void Clear()
    {
        _pages = [];
        _pageNames = [];
        _sourcePages = [];
        _activePage = [];
        ActivePageIndex = 0;
    }

    private void SetOneToOne(ParamRef?[][] pages)
    {
        _pages = Snapshot(pages);
        // Plain pages have no titles. Empty strings keep PageNames the same length as Pages.
        _pageNames = new string[_pages.Length];
        Array.Fill(_pageNames, "");
        // Each plan page is its own document page, so SourcePageOf(i) returns i.
        _sourcePages = [.. Enumerable.Range(0, _pages.Length)];
    }

    private static int Normalise(int count) => count > 0 ? count : DefaultSlotCount;

    private static ParamRef?[][] Snapshot(ParamRef?[][] pages)
    {
        var result = new ParamRef?[pages.Length][];
        // Only the outer arrays are copied. The ParamRef entries stay shared.
        for (var i = 0; i < pages.Length; i++) result[i] = (ParamRef?[])pages[i].Clone();
        return result;
    }

    private static ParamRef?[] Resize(ParamRef?[] slots, int length)
    {
        var resized = new ParamRef?[length];
        Array.Copy(slots, resized, Math.Min(slots.Length, length));
        return resized;
    }
}
