namespace IxleNor.Core.Daw;

/// <summary>
///     Whether a DAW can undo (and whether it can redo), in whatever terms the DAW counts —
///     Logic's Undo buffer, Ableton's transaction log, VST3's undo completion state.
/// </summary>
public sealed record EditHistoryState(bool CanUndo, bool CanRedo);
