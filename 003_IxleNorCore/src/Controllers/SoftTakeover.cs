using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxleNor.Core.Controllers;

/// <summary>
/// Withholds controller positions that are not worth applying.
/// </summary>
/// <remarks>
/// Three reasons a position is held back or a hold is dropped:
///
/// 1. Pickup - a fresh control stays silent until it has crossed the current
///    value or come within reach of it.
///
/// 2. Retarget - switching pages or pinning a track puts a new target under a
///    knob, which must then pick that target up again.
///
/// 3. Moved elsewhere - once the rest gap has passed, a target that no longer
///    sits at this knob's last write must be picked up again.
/// </remarks>
public sealed class SoftTakeover
{
    /// <summary>How long a knob holds off after being moved by hand elsewhere</summary>
    public const int DefaultRestMs = 250;

    /// <summary>
    /// What counts as unchanged for a continuous target.
    /// </summary>
    private const double ContinuousReach = 0.011811023622047244;
    private readonly int _restMs;
    private readonly Lock _gate = new();
    private readonly Dictionary<(string ModelId, int Slot), Knob> _knobs = new();

    public SoftTakeover(int restMs = DefaultRestMs) => _restMs = restMs;

    /// <summary>
    /// Half a step of the given resolution plus the continuous tolerance; the
    /// tolerance alone where there are no steps at all.
    /// </summary>
    private static double ReachFor(int steps) =>
        steps >= 2 ? 0.5 / (steps - 1) + ContinuousReach : ContinuousReach;

    /// <summary>
    /// Whether a fresh position is just what the last accepted write already
    /// produced, once it has been rounded back through this resolution.
    ///
    /// Rounded, half-down and floored readings of the written value all count.
    /// </summary>
    private static bool IsOwnWrite(double current, double written, int steps)
    {
        // Continuous targets compare with the tolerance only.
        if (steps < 2)
            return Math.Abs(current - written) <= ContinuousReach;

        var last = steps - 1;
        return new[]
            {
                Math.Round(written * last, MidpointRounding.AwayFromZero),
                Math.Ceiling(written * last - 0.5),
                Math.Min(last, Math.Floor(written * steps)),
            }
            .Select(step => step / last)
            .Any(reachable => Math.Abs(current - reachable) <= ContinuousReach);
    }
    /// <summary>
    /// Should this control position be written to its parameter
    /// </summary>
    /// <param name="modelId">Controller model identifier.</param>
    /// <param name="slot">Requested slot number.</param>
    /// <param name="target">What the slot controls.</param>
    /// <param name="position">Requested control position.</param>
    /// <param name="current">Current target value.</param>
    /// <param name="steps">Number of selectable positions.</param>
    /// <param name="arrivedMs">Arrival time in milliseconds.</param>
    /// <returns>True if the position should be written, false while waiting for takeover.</returns>
    public bool Accepts(string modelId, int slot, SlotTarget target, double position, double current,
        int steps, long arrivedMs)
    {
        var reach = ReachFor(steps);

        lock (_gate)
        {
            var key = (modelId, slot);
            if (!_knobs.TryGetValue(key, out var knob))
            {
                // A brand-new knob has no earlier position, so it can only start holding through
                // the reach test below.
                knob = new Knob(target, position);
                _knobs[key] = knob;
            }
            else
            {
                // Switching pages or pinning a track changes what is under a
                // motionless knob, and its position is absolute, so it would
                // otherwise set the new target wherever the old one happened
                // to be.
                if (knob.Target != target)
                {
                    knob.Target = target;
                    knob.Holding = false;
                }

                // Once the rest gap has passed, a target that no longer sits
                // at this knob's last write has been moved elsewhere, so the
                // knob has to pick it up again.
                if (knob.Holding && arrivedMs - knob.WrittenAt >= _restMs
                    && !IsOwnWrite(current, knob.Written, steps))
                {
                    knob.Holding = false;
                }

                // A product at or below zero means the knob crossed the current value, or reached
                // it, between the last sample and this one.
                if (!knob.Holding && (knob.Position - current) * (position - current) <= 0)
                    knob.Holding = true;
            }

            if (!knob.Holding && Math.Abs(position - current) <= reach)
                knob.Holding = true;

            // The position is stored even when the write is rejected, so the next sample can test
            // for a crossing.
            knob.Position = position;
            if (!knob.Holding)
                return false;

            knob.Written = position;
            knob.WrittenAt = arrivedMs;
            return true;
        }
    }

    /// <summary>
    /// An operator moved this control while it was not plugged into a parameter.
    /// </summary>
    /// <param name="modelId">Model identifier.</param>
    /// <param name="slot">Requested slot number.</param>
    /// <param name="position">Requested control position.</param>
    /// <invariant>Knob state is reset to a pristine PendingPickup state.</invariant>
    public void MovedWhileUnmapped(string modelId, int slot, double position)
    {
        lock (_gate)
        {
            // A null target makes the next mapped sample count as a retarget. The stored position
            // also lets that sample detect a crossing.
            _knobs[(modelId, slot)] = new Knob(null, position);
        }
    }
    /// <summary>
    /// Forget what one model's controls last did
    /// </summary>
    /// <param name="modelId">Controller model identifier.</param>
    /// <invariant>All knob states for the specified modelId are cleared.</invariant>

    public void Forget(string modelId)
    {
        lock (_gate)
        {
            // The keys are copied to a list before removal, because the dictionary cannot change
            // while it is being enumerated.
            foreach (var key in _knobs.Keys.Where(key => key.ModelId == modelId).ToList())
                _knobs.Remove(key);
        }
    }

    private sealed class Knob
    {
        public SlotTarget? Target;
        public double Position;
        public bool Holding;

        public double Written;
        public long WrittenAt;

        public Knob(SlotTarget? target, double position)
        {
            Target = target;
            Position = position;
        }
    }
}
