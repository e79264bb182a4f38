namespace IxleNor.Core.Daw;

/// <summary>
/// A boolean mixer switch (mute/solo): <see cref="On"/> is the current state and
/// <see cref="Available"/> whether the target exists and exposes the switch reliably
/// (master/clips have neither). Unavailable means read-only.
/// </summary>
public readonly record struct MixerToggle(bool On, bool Available)
{
    /// <summary>
    /// Fallback for targets without a switch: off and read-only.
    /// </summary>
    public static MixerToggle None { get; } = new(false, false);
}

/// <summary>
/// Read-model of the selected track's mixer surface, keyed by semantic targets.
/// </summary>
/// <param name="TrackIndex">Selected track index; -1 until the host reports one.</param>
/// <param name="TrackName">Selected track name; empty if the host doesn't expose it.</param>
/// <param name="TrackColor">Display colour.</param>
/// <param name="Volume">Channel volume.</param>
/// <param name="Pan">Channel pan.</param>
/// <param name="Sends">Sends in host order.</param>
/// <param name="Mute">Channel mute toggle.</param>
/// <param name="Solo">Channel solo toggle.</param>
/// <param name="MainVolume">Master/main track volume.</param>
public sealed record TrackMixerState(
    int TrackIndex,
    string TrackName,
    int TrackColor,
    MixerControl Volume,
    MixerControl Pan,
    IReadOnlyList<MixerControl> Sends,
    MixerToggle Mute,
    MixerToggle Solo,
    MixerControl MainVolume)
{
    /// <summary>Resolves a send by index, or <see cref="MixerControl.None"/> past the end.</summary>
    public MixerControl SendAt(int sendIndex)
        => (uint)sendIndex < (uint)Sends.Count ? Sends[sendIndex] : MixerControl.None;

    /// <summary>Resolves the control for any control-shaped <paramref name="target"/>.</summary>
    public MixerControl ControlFor(MixerTarget target, int sendIndex = default) => target switch
    {
        MixerTarget.Volume => Volume,
        MixerTarget.Pan => Pan,
        MixerTarget.MainVolume => MainVolume,
        MixerTarget.Send => SendAt(sendIndex),
        _ => MixerControl.None,
    };

    /// <summary>Resolves the toggle for any toggle-shaped <paramref name="target"/>.</summary>
    public MixerToggle ToggleFor(MixerTarget target) => target switch
    {
        MixerTarget.Mute => Mute,
        MixerTarget.Solo => Solo,
        _ => MixerToggle.None,
    };

    // Surface count says "no controls" when every fader/pan/toggle view is missing.
    public bool HasAnyControl =>
        Volume.Enabled || Pan.Enabled || MainVolume.Enabled || Mute.Available || Solo.Available
        || Sends.Any(send => send.Enabled);
}
