namespace IxleNor.Core.Daw;

/// <summary>
/// One strip of a multi-track mixer view: the track it represents, identified by more
/// than its index, plus the state of the controls bound for it.
/// </summary>
/// <param name="TrackIndex">Host track index, the key a surface addresses the strip by.</param>
/// <param name="TrackName">Display name.</param>
/// <param name="TrackColor">Display colour.</param>
public sealed record MixerChannel(
    int TrackIndex,
    string TrackName,
    int TrackColor,
    MixerControl Volume,
    MixerControl Pan,
    MixerToggle Mute,
    MixerToggle Solo)
{
    /// <summary>Resolves the strip's control for a target, or <see cref="MixerControl.None"/>.</summary>
    public MixerControl ControlFor(MixerTarget target) => target switch
    {
        MixerTarget.Volume => Volume,
        MixerTarget.Pan => Pan,
        _ => MixerControl.None,
    };

    /// <summary>Resolves the strip's toggle for a target, or <see cref="MixerToggle.None"/>.</summary>
    public MixerToggle ToggleFor(MixerTarget target) => target switch
    {
        MixerTarget.Mute => Mute,
        MixerTarget.Solo => Solo,
        _ => MixerToggle.None,
    };
}
