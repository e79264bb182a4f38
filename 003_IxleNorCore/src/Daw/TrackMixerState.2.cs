using System.Linq;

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
/// Display-side snapshot of one track for the mixer surface: its per-track channel
/// strip controls, in Logic's channel-strip order (volume fader → sends → pan), plus
/// the mute/solo switches.
/// </summary>
public sealed record TrackMixerState(
    int TrackIndex,
    string TrackName,
    int TrackColor,
    MixerControl Volume,
    MixerControl Pan,
    System.Collections.Generic.IReadOnlyList<MixerControl> Sends,
    MixerToggle Mute,
    MixerToggle Solo,
    MixerControl MainVolume)
{
    /// <summary>
    /// An out-of-range send index, negative included since the uint cast wraps it to a large value,
    /// yields MixerControl.None rather than throwing. Targets other than Volume, Pan, MainVolume
    /// and Send also give None.
    /// </summary>
    public MixerControl ControlFor(MixerTarget target, int sendIndex = 0) => target switch
    {
        MixerTarget.Volume => Volume,
        MixerTarget.Pan => Pan,
        MixerTarget.MainVolume => MainVolume,
        MixerTarget.Send => (uint)sendIndex < (uint)Sends.Count ? Sends[sendIndex] : MixerControl.None,
        _ => MixerControl.None,
    };

    /// <summary>
    /// Only Mute and Solo map to switches; any other target gets MixerToggle.None, which is off and
    /// unavailable.
    /// </summary>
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
