namespace IxleNor.Core.Daw.LogicPro;

/// <summary>Judges the mute-lamp readbacks of one Logic control surface. A lit readback
/// from a lamp that may be blinking is held back until it has stayed lit for SettleMs,
/// so a blink is not taken for a mute.</summary>
public sealed class LogicMuteLamp
{
    public const int SettleMs = 1000;
    /// <summary>
    /// Holds, per key, the time of the first lit readback seen while blinking was possible.
    /// </summary>
    private readonly Dictionary<int, long> _litSince = new();

    /// <summary>The lamp state to report now, or null to stay silent: a "lit" readback
    /// while $mayBlink waits out the settling window.</summary>
    public bool? Report(int key, bool lit, bool mayBlink, long nowMs)
    {
        if (lit && mayBlink)
        {
            // The first lit blinking readback opens this key's window and later ones keep it, so a
            // lamp is reported once it has stayed lit for SettleMs.
            _litSince.TryAdd(key, nowMs);
            return null;
        }
        // Any other readback, unlit or not blinkable, cancels the pending wait and is reported
        // right away.
        _litSince.Remove(key);
        return lit;
    }

    /// <summary>Mute-lamp keys whose lit readback has now held for the settling window,
    /// removed from the watch list.</summary>
    public IReadOnlyList<int> Settled(long nowMs)
    {
        var keys = _litSince
            .Where(lamp => nowMs - lamp.Value >= SettleMs)
            .Select(lamp => lamp.Key)
            .ToList();
        foreach (var key in keys)
        {
            _litSince.Remove(key);
        }
        return keys;
    }

    /// <summary>The instant a lit lamp settles, or null when none is pending.</summary>
    public long? NextSettleAt => _litSince.Count == 0 ? null : _litSince.Values.Min() + SettleMs;
}
