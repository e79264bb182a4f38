/*
 * Declares immutable records for inbound mixer data (single values, bank headers, per-track names
 * and values) plus reset and completion markers, all sharing the CubaseInbound base.
 */
namespace IxleNor.Core.Daw.Cubase;

public sealed record CubaseMixerValue(MixerTarget Target, int SendIndex, float Value, string DisplayValue,
    string Name, bool Enabled) : CubaseInbound;
/// <summary>
/// A record with no parameters carries no data, so its type alone is the message.
/// </summary>
public sealed record CubaseMixerReset: CubaseInbound;
public sealed record CubaseMixerBank(int FirstTrackIndex, int Count) : CubaseInbound;
public sealed record CubaseMixerBankChannel(int TrackIndex, string Name) : CubaseInbound;
public sealed record CubaseMixerBankValue(int TrackIndex, MixerTarget Target, float Value, string DisplayValue,
    bool Enabled) : CubaseInbound;
public sealed record CubaseMixerBankDone: CubaseInbound;
public sealed record CubaseDeviceInfoDone: CubaseInbound;
