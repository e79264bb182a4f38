using System;
using System.Collections.Generic;
using System.Threading;

namespace IxleNor.Core.Controllers;

/// <summary>
/// Keeps encoder motion continuous before the backend has accepted a change.
/// </summary>
public sealed class RelativeTurns
{
    /// <summary>Longest gap between accepted steps of one uninterrupted turn</summary>
    public const int DefaultRestMs = 250;

    private readonly int _restMs;
    private readonly Lock _gate = new();
    private readonly Dictionary<(string ModelId, int Slot), (SlotTarget Target, double Value, long WrittenAt)> _turning = new();

    public RelativeTurns(int restMs = DefaultRestMs) => _restMs = restMs;


    /// <summary>Position after the next detent.</summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="slot">Requested slot number.</param>
    /// <param name="target">What the slot controls.</param>
    /// <param name="current">Value before this step.</param>
    /// <param name="delta">Signed change in fixed-step units.</param>
    /// <param name="startedMs">Turn start time in milliseconds.</param>
    /// <param name="endedMs">Turn end time in milliseconds.</param>
    /// <returns>Clamped target value.</returns>
    /// <invariant>Remembered target is clamped to 0..1.</invariant>
    public double Next(string modelId, int slot, SlotTarget target, double current, double delta,
        long startedMs, long endedMs)
    {
        lock (_gate)
        {
            var key = (modelId, slot);
            // The remembered value carries over only for the same target and within the rest gap.
            // A page switch or a pause starts again from the backend value.
            var turning = _turning.TryGetValue(key, out var memory)
                && memory.Target == target && startedMs - memory.WrittenAt < _restMs;
            // During a turn, the value the backend reports may not yet show earlier steps.
            // Building on it would lose those steps.
            var previous = turning ? memory.Value : current;
            // For example, a remembered 0.98 plus 0.05 gives 1.0.
            var next = Math.Clamp(previous + delta, 0d, 1d);
            _turning[key] = (target, next, endedMs);
            return next;
        }
    }
}
