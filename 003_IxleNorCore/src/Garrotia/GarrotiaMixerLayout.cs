using IxleNor.Core.Daw;

namespace IxleNor.Core.Garrotia;

/// <summary>A per-channel 16x2 mixer slot: one channel display, and its knob and button.</summary>
public readonly record struct MixerChannelSlot(int Channel, MixerTarget Target);

/// <summary>
/// The per-channel mixer bound to the Garrotia 16x2.
///
/// <para>
/// This is deliberately <b>not</b> the <see cref="GarrotiaTrackLayout"/> shape:
/// </para>
/// <list type="bullet">
///   <item>Track shows one strip. The mixer shows one channel per column.</item>
///   <item>The mixer's knobs and buttons split six and six — top row Pan and
///   Mute, bottom row Volume and Solo.</item>
/// </list>
///
/// <para>
/// Six channels wide, scrolled in banks of six: parameter 0-5 are the top row
/// (knobs Pan, buttons Mute), 6-11 the bottom (Volume, Solo).
/// </para>
/// </summary>
public static class GarrotiaMixerLayout
{
    public const string PageName = "Mixer";

    /// <summary>Channels shown per bank. One bank is one display.</summary>
    public const int ChannelCount = 6;

    /// <summary>Top row pans, bottom row sets volume.</summary>
    public static MixerChannelSlot? KnobAt(int deviceIndex) =>
        At(deviceIndex, MixerTarget.Pan, MixerTarget.Volume);

    public static MixerChannelSlot? ButtonAt(int buttonIndex) =>
        At(buttonIndex, MixerTarget.Mute, MixerTarget.Solo);

    private static MixerChannelSlot? At(
        int index, MixerTarget topRow, MixerTarget bottomRow)
    {
        // The uint cast sends negative indexes above the range too, so only 0-11 map.
        if ((uint)index >= 2 * ChannelCount) return null;

        // Index 8 gives channel 2 on the bottom row; index 2 gives channel 2 on the top.
        return new MixerChannelSlot(index % ChannelCount,
            index < ChannelCount ? topRow : bottomRow);
    }

    /// <summary>The first channel of the bank containing a track.</summary>
    public static int BankStartFor(int trackIndex) =>
        Math.Max(0, trackIndex) / ChannelCount * ChannelCount;

    /// <summary>The displayed bank number — one-based, which is how they are counted.</summary>
    public static int BankNumber(int bankStart) => bankStart / ChannelCount + 1;

    /// <summary>
    /// Eight tracks give a last bank start of 6, so two banks. Zero tracks clamp to bank start 0,
    /// still one bank.
    /// </summary>
    public static int BankCount(int trackCount) => BankNumber(BankStartFor(trackCount - 1));

    /// <summary>
    /// The displayed track range of a bank; empty when the bank has no channels.
    /// </summary>
    public static string BankLabel(MixerBankState bank)
    {
        if (bank.Channels.Count == 0) return "";

        // Shown one-based: first track index 6 with two channels reads "Tracks 7-8".
        int first = bank.FirstTrackIndex + 1;
        int last = bank.FirstTrackIndex + bank.Channels.Count;
        return last > first ? $"Tracks {first}-{last}" : $"Track {first}";
    }

    /// <summary>
    /// Never steps past the last bank or below zero; with 8 tracks, start 6 plus delta 1 stays at
    /// 6.
    /// </summary>
    public static int StepBank(int bankStart, int delta, int trackCount) =>
        Math.Clamp(bankStart + delta * ChannelCount, 0, BankStartFor(trackCount - 1));
}
