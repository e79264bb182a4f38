using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxleNor.Core.Controllers;

/// <summary>
/// Groups fast change packets from one control into one actuation packet.
/// </summary>
public sealed class PendingTicks
{
    private readonly int _restMs;
    private readonly Lock _gate = new();
    private readonly List<Turn> _turns = [];

    /// <summary>
    /// Samples closer together than this gap are merged into one turn.
    /// </summary>
    public PendingTicks(int restMs = 250) => _restMs = restMs;


    /// <summary>Add a relative control sample.</summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="slot">Requested slot number.</param>
    /// <param name="delta">Signed change in fixed-step units.</param>
    /// <param name="arrivedMs">Arrival time in milliseconds.</param>
    public void Add(string modelId, int slot, double delta, long arrivedMs)
    {
        lock (_gate)
        {
            // Only the latest turn for this control can grow. Older turns for the same control
            // stay as they are.
            var last = _turns.FindLastIndex(turn => turn.ModelId == modelId && turn.Slot == slot);
            // The gap is measured from the last sample of the turn, not its first. A steady turn
            // therefore keeps growing for as long as the samples keep coming.
            if (last >= 0 && arrivedMs - _turns[last].EndedMs < _restMs)
            {
                // Deltas are added without clamping. Clamping happens when the turn is applied.
                _turns[last] = _turns[last] with { Delta = _turns[last].Delta + delta, EndedMs = arrivedMs };
                return;
            }

            _turns.Add(new Turn(modelId, slot, delta, arrivedMs, arrivedMs));
        }
    }

    /// <summary>
    /// Remove and return the accumulated change packets in arrival order.
    /// </summary>
    /// <returns>A read-only list of accumulated change packets.</returns>
    /// <invariant>The accumulated list is cleared before returning.</invariant>
    public IReadOnlyList<Turn> TakeAll()
    {
        lock (_gate)
        {
            if (_turns.Count == 0) return [];

            // A copy is returned, so later calls to Add cannot change what the caller is going
            // through.
            var taken = _turns.ToList();
            _turns.Clear();
            return taken;
        }
    }

    /// <summary>A turn for one slot</summary>
    public readonly record struct Turn(string ModelId, int Slot, double Delta, long StartedMs, long EndedMs);
}
