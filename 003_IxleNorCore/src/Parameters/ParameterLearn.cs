namespace IxleNor.Core.Parameters;

/// <summary>
/// One move-to-learn session: the parameter snapshot taken when learning on a
/// plugin slot began. The start values are the baseline incoming
/// <c>params/changed</c> pushes are compared against
/// (<see cref="IsMovedByUser"/>).
/// </summary>
public sealed class ParameterLearn
{
    /// <summary>Input arriving within this window after the program's own
    /// output is treated as its echo, never as a move. Applied before the
    /// value comparison.</summary>
    public static readonly TimeSpan OwnInputEchoWindow = TimeSpan.FromMilliseconds(500);

    private readonly Dictionary<int, float> _startValues;

    public int SlotIndex { get; }

    /// <summary>
    /// The snapshot is fixed at construction. Parameters that appear later are never compared, so
    /// they never count as moved.
    /// </summary>
    public ParameterLearn(int slotIndex, IEnumerable<LiveParam> liveParams)
    {
        SlotIndex = slotIndex;
        // A catalogue can carry duplicate ids: GroupBy keeps the last value
        // per id where ToDictionary would throw.
        _startValues = liveParams
            .GroupBy(p => p.Id)
            .ToDictionary(g => g.Key, g => g.Last().Value);
    }

    /// <summary>
    /// Whether an incoming value differs from this session's start snapshot -
    /// true means the user has moved the parameter mid-learn.
    /// </summary>
    public bool IsMovedByUser(LiveParam update, TimeSpan sinceOwnInput) =>
        sinceOwnInput >= OwnInputEchoWindow
        && !float.IsNaN(update.Value)
        && _startValues.TryGetValue(update.Id, out var startValue)
        && startValue != update.Value;
}
