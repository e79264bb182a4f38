using System.Linq;

namespace IxleNor.Core.Daw;

/// <summary>
/// A window of channel strips for console views, assembled by <see cref="MixerBankBuilder"/>
/// as per-track mixer messages arrive.
/// </summary>
/// <param name="FirstTrackIndex">Track index shown in the first strip.</param>
/// <param name="Channels">Ordered channel strips for the visible window.</param>
public sealed record MixerBankState(int FirstTrackIndex, IReadOnlyList<MixerChannel> Channels)
{
    /// <summary>
    /// Returns null for any index outside the window; the unsigned cast folds negative indices into
    /// the same single range check.
    /// </summary>
    public MixerChannel? ChannelAt(int channel)
        => (uint)channel < (uint)Channels.Count ? Channels[channel] : null;
}

/// <summary>Builds a <see cref="MixerBankState"/> from per-track mixer messages.</summary>
public sealed class MixerBankBuilder
{
    /// <summary>
    /// Begin clamps the requested count to this, so a larger bank is silently truncated and later
    /// messages for tracks past it are dropped.
    /// </summary>
    public const int MaxChannels = 32;

    private MixerChannel[] _channels = [];
    private int _first;
    private bool _complete;

    public void Begin(int firstTrackIndex, int count)
    {
        _first = firstTrackIndex;
        // Every slot starts as a placeholder strip with empty name and None controls, so a strip
        // whose messages never arrive still has its track index.
        _channels = Enumerable.Range(firstTrackIndex, Math.Clamp(count, 0, MaxChannels))
            .Select(index => new MixerChannel(index, "", 0, MixerControl.None, MixerControl.None, MixerToggle.None, MixerToggle.None))
            .ToArray();
        // Starting a new bank invalidates any earlier completion until Complete is called again.
        _complete = false;
    }

    public void SetName(int trackIndex, string name)
        => Update(trackIndex, channel => channel with { TrackName = name });

    public void SetControl(int trackIndex, MixerTarget target, MixerControl control)
        => Update(trackIndex, channel => target switch
        {
            MixerTarget.Volume => channel with { Volume = control },
            MixerTarget.Pan => channel with { Pan = control },
            _ => channel,
        });

    public void SetToggle(int trackIndex, MixerTarget target, MixerToggle toggle)
        => Update(trackIndex, channel => target switch
        {
            MixerTarget.Mute => channel with { Mute = toggle },
            MixerTarget.Solo => channel with { Solo = toggle },
            _ => channel,
        });

    /// <summary>Marks the bank complete and returns it.</summary>
    public MixerBankState Complete()
    {
        _complete = true;
        // Returns a copy of the slots, so updates after completion don't alter the returned bank.
        return new MixerBankState(_first, [.. _channels]);
    }

    /// <summary>
    /// Null until Complete has been called since the last Begin.
    /// </summary>
    public MixerBankState? Build() => _complete ? new MixerBankState(_first, [.. _channels]) : null;

    private void Update(int trackIndex, Func<MixerChannel, MixerChannel> change)
    {
        // Messages are addressed by host track index; subtracting the first index gives the slot,
        // and tracks outside the window are ignored.
        int slot = trackIndex - _first;
        if ((uint)slot < (uint)_channels.Length)
            _channels[slot] = change(_channels[slot]);
    }
}
