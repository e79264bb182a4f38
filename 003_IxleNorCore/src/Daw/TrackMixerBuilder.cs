/*
 * Collects a track's mixer values one message at a time into mutable fields, then snapshots them
 * into a TrackMixerState. SetTrack sets the track's identity, and SetControl and SetToggle route
 * each target to its own field. Build copies the sends list, so later changes don't alter earlier
 * states. Reset clears sends, volume, pan, mute and solo, but it keeps the track identity and main
 * volume.
 */
namespace IxleNor.Core.Daw;

/// <summary>Accumulates a track's mixer messages into an immutable <see cref="TrackMixerState"/>.</summary>
public sealed class TrackMixerBuilder
{
    public const int MaxSends = 32;

    private readonly List<MixerControl> _sends = [];

    private int _trackIndex = -1;
    private string _trackName = "";
    private int _trackColor;
    private MixerControl _volume = MixerControl.None;
    private MixerControl _pan = MixerControl.None;
    private MixerControl _mainVolume = MixerControl.None;
    private MixerToggle _mute = MixerToggle.None;
    private MixerToggle _solo = MixerToggle.None;

    public void Reset()
    {
        _sends.Clear();
        _volume = MixerControl.None;
        _pan = MixerControl.None;
        _mute = MixerToggle.None;
        _solo = MixerToggle.None;
    }

    public void SetTrack(int index, string name, int color = 0)
    {
        _trackIndex = index;
        _trackName = name;
        _trackColor = color;
    }

    /// <summary>
    /// Targets other than Volume, Pan, MainVolume and Send are ignored, and sendIndex is read only
    /// for Send.
    /// </summary>
    public void SetControl(MixerTarget target, int sendIndex, MixerControl control)
    {
        switch (target)
        {
            case MixerTarget.Volume: _volume = control; break;
            case MixerTarget.Pan: _pan = control; break;
            case MixerTarget.MainVolume: _mainVolume = control; break;
            case MixerTarget.Send: SetSend(sendIndex, control); break;
        }
    }

    public void SetToggle(MixerTarget target, MixerToggle toggle)
    {
        switch (target)
        {
            case MixerTarget.Mute: _mute = toggle; break;
            case MixerTarget.Solo: _solo = toggle; break;
        }
    }

    /// <summary>
    /// Send indices past the end of the list, including negative ones, resolve to None instead of
    /// throwing.
    /// </summary>
    public MixerControl ControlFor(MixerTarget target, int sendIndex = 0) => target switch
    {
        MixerTarget.Volume => _volume,
        MixerTarget.Pan => _pan,
        MixerTarget.MainVolume => _mainVolume,
        MixerTarget.Send => (uint)sendIndex < (uint)_sends.Count ? _sends[sendIndex] : MixerControl.None,
        _ => MixerControl.None,
    };

    public MixerToggle ToggleFor(MixerTarget target) => target switch
    {
        MixerTarget.Mute => _mute,
        MixerTarget.Solo => _solo,
        _ => MixerToggle.None,
    };

    /// <summary>
    /// Negative indices become large through the unsigned cast, so they are dropped along with any
    /// index at or above MaxSends. Gaps are padded with None, so setting send 3 on an empty list
    /// gives four entries, the first three disabled.
    /// </summary>
    private void SetSend(int sendIndex, MixerControl control)
    {
        if ((uint)sendIndex >= MaxSends)
            return;

        while (_sends.Count <= sendIndex)
            _sends.Add(MixerControl.None);

        _sends[sendIndex] = control;
    }

    public TrackMixerState Build() => new(_trackIndex, _trackName, _trackColor,
        _volume, _pan, [.. _sends], _mute, _solo, _mainVolume);
}
