using IxleNor.Core.Daw;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// What a Garrotia control points at on the selected track: a mixer target, or a
/// send by index.
/// </summary>
public readonly record struct MixerSlot(MixerTarget Target, int SendIndex = 0);

/// <summary>
/// The per-track mixer bound to the Garrotia 16x2.
///
/// <para>
/// Knob 0 pans, knobs 2-5 are one group of sends, knob 6 is the track volume and
/// knob 11 the main volume. Button 0 mutes, button 6 solos.
/// </para>
/// </summary>
public static class GarrotiaTrackLayout
{
    public const string PageName = "Track";

    public const int SendsPerGroup = 4;

    public const int KnobSteps = 97;

    private const int PanKnob = 0;
    private const int FirstSendKnob = 2;
    private const int VolumeKnob = 6;
    private const int MainVolumeKnob = 11;

    /// <summary>
    /// sendGroup 1 on knob 3 gives send index 5, the second send of the second group.
    /// </summary>
    public static MixerSlot? KnobAt(int deviceIndex, int sendGroup = 0) => deviceIndex switch
    {
        PanKnob => new MixerSlot(MixerTarget.Pan),
        >= FirstSendKnob and < FirstSendKnob + SendsPerGroup =>
            new MixerSlot(MixerTarget.Send, sendGroup * SendsPerGroup + deviceIndex - FirstSendKnob),
        VolumeKnob => new MixerSlot(MixerTarget.Volume),
        MainVolumeKnob => new MixerSlot(MixerTarget.MainVolume),
        _ => null,
    };

    /// <summary>
    /// Only buttons 0 and 6 are bound; every other index returns null.
    /// </summary>
    public static MixerTarget? ButtonAt(int buttonIndex) => buttonIndex switch
    {
        0 => MixerTarget.Mute,
        6 => MixerTarget.Solo,
        _ => null,
    };

    /// <summary>How many send groups the track needs; at least one.</summary>
    public static int SendGroupCount(TrackMixerState mixer) =>
        Math.Max(1, (SendCount(mixer) + SendsPerGroup - 1) / SendsPerGroup);

    /// <summary>The number of sends up to and including the last enabled one.</summary>
    public static int SendCount(TrackMixerState mixer)
    {
        int count = 0;
        // Disabled sends before the last enabled one still count, so each keeps its index; enabled
        // sends 0 and 2 give 3.
        for (int i = 0; i < mixer.Sends.Count; i++)
        {
            if (mixer.Sends[i].Enabled)
                count = i + 1;
        }
        return count;
    }

    /// <summary>
    /// A one-based range for the group, cut at the send count; group 1 with 6 sends reads "Sends
    /// 5-6".
    /// </summary>
    public static string SendGroupLabel(int sendGroup, int sendCount)
    {
        int first = sendGroup * SendsPerGroup + 1;
        int last = Math.Min((sendGroup + 1) * SendsPerGroup, sendCount);
        // When the cut leaves a single send, the label is singular.
        return last > first ? $"Sends {first}-{last}" : $"Send {first}";
    }
}
