using System.Globalization;
using System.Text;

namespace IxleNor.Core.Daw.Cubase;

/// <summary>
/// The message codecs of the communication protocol: plain byte-array functions
/// and records, with no reference to the link that carries them.
///
/// Every message is a sysex frame - <c>0xF0</c> header body <c>0xF7</c> - whose
/// body fields are ASCII text separated by <c>|</c> (char 124); numbers are
/// written in invariant decimal.
///
/// The builders write the outgoing commands, and <see cref="Parse"/> reads the
/// incoming frames - unknown header, wrong field count, or an unparsable number
/// yield <c>null</c>, never a throw.
/// </summary>
public static class CubaseSysex
{
    public const byte Start = 0xF0;
    public const byte End = 0xF7;
    public const byte Separator = 0x7C; // '|'

    /// <summary>Device info: "name|version|vendor|format|index|deviceCount".</summary>
    public const byte HeaderDeviceInfo = 0x10;

    /// <summary>Parameter value: "index|name|value" inbound, "index|value" when set.</summary>
    public const byte HeaderParameterProcessValue = 0x11;

    /// <summary>Display value push: "index|name|text"</summary>
    public const byte HeaderParameterDisplayValue = 0x12;

    /// <summary>Parameter descriptor line: "index|name|value|displayValue" or "index|name|value|displayValue|steps|readOnly".</summary>
    public const byte HeaderParameterInfo = 0x13;

    /// <summary>Marks the end of a device info list.</summary>
    public const byte HeaderDeviceInfoDone = 0x14;

    /// <summary>Preset info; ignored.</summary>
    public const byte HeaderPresetInfo = 0x15;

    /// <summary>No device is selected.</summary>
    public const byte HeaderNoDeviceSelected = 0x16;

    /// <summary>Selected track descriptor: "name|index|type|totalTrackCount" or adds "color".</summary>
    public const byte HeaderTrackInfo = 0x17;

    /// <summary>Undo/redo state; ignored.</summary>
    public const byte HeaderUndoRedoState = 0x18;

    /// <summary>Marks the end of a parameter stream.</summary>
    public const byte HeaderSendParametersDone = 0x19;

    /// <summary>Command frame requesting the parameters: "".</summary>
    public const byte HeaderGetParameters = 0x1A;

    /// <summary>Command frame invoking native undo: "".</summary>
    public const byte HeaderUndo = 0x1C;

    /// <summary>Command frame invoking native redo: "".</summary>
    public const byte HeaderRedo = 0x1D;

    /// <summary>Device list of the selected track: four fields per device, the first its index.</summary>
    public const byte HeaderTrackDevices = 0x1E;

    /// <summary>Command frame selecting the host track by 0-based index: "index".</summary>
    public const byte HeaderSelectTrack = 0x1F;

    /// <summary>Bypass state, both directions: "enabled" as 1 or 0.</summary>
    public const byte HeaderBypass = 0x26;

    /// <summary>Track list: "index|name" per track.</summary>
    public const byte HeaderTrackList = 0x28;

    /// <summary>Mixer value: target, send index, value, two texts and a flag.</summary>
    public const byte HeaderMixerValue = 0x29;

    /// <summary>Mixer reset: "".</summary>
    public const byte HeaderMixerReset = 0x2A;

    /// <summary>Command frame setting a mixer value: "target|sendIndex|value".</summary>
    public const byte HeaderSetMixerValue = 0x2B;

    /// <summary>Command frame requesting the mixer values: "".</summary>
    public const byte HeaderGetMixer = 0x2C;

    /// <summary>Command frame opening the device's plug-in window: "".</summary>
    public const byte HeaderPluginWindow = 0x2D;

    /// <summary>
    /// Navigation commands carry one raw byte of steps rather than ASCII text, so values 0xF0 and
    /// above would collide with the framing bytes.
    /// </summary>
    public const byte HeaderNextDevice = 0x20;

    public const byte HeaderPreviousDevice = 0x21;

    public const byte HeaderNextTrack = 0x22;

    public const byte HeaderPreviousTrack = 0x23;

    /// <summary>Connect frame: "protocolLevel", or empty.</summary>
    public const byte HeaderConnect = 0x25;

    /// <summary>Target contract header 0x2E: "trackIndex|deviceIndex".</summary>
    public const byte HeaderWatchTarget = 0x2E;

    /// <summary>Unwatch contract header 0x2F: "" or "trackIndex|deviceIndex".</summary>
    public const byte HeaderUnwatch = 0x2F;

    /// <summary>Target contract header 0x30: "index|value" or "trackIndex|deviceIndex|index|value".</summary>
    public const byte HeaderSetWatchedParameter = 0x30;

    /// <summary>Target contract header 0x31: "trackIndex|deviceIndex|name|manufacturer|category|version".</summary>
    public const byte HeaderWatchedDeviceInfo = 0x31;

    /// <summary>Parameter contract header 0x32 without/with steps and read-only: "trackIndex|deviceIndex|index|name|value|display" plus optional "steps|readOnly".</summary>
    public const byte HeaderWatchedParameterInfo = 0x32;

    /// <summary>Target contract header 0x33 push form: "trackIndex|deviceIndex|index|name|normalizedValue|display".</summary>
    public const byte HeaderWatchedParameterValue = 0x33;

    /// <summary>Asynchronous target done marker 0x34: "trackIndex|deviceIndex".</summary>
    public const byte HeaderWatchedDeviceDone = 0x34;

    /// <summary>Asynchronous target gone marker 0x35: "trackIndex|deviceIndex".</summary>
    public const byte HeaderWatchedDeviceGone = 0x35;

    /// <summary>Driver version 0x36: "version".</summary>
    public const byte HeaderDriverVersion = 0x36;

    /// <summary>Inventory batch 0x38; the 0x39 targeted variant repeats the target pair before the stride.</summary>
    public const byte HeaderParameterInfoBatch = 0x38;
    public const byte HeaderWatchedParameterInfoBatch = 0x39;

    public const byte HeaderWatchMixerBank = 0x3A;
    public const byte HeaderMixerBank = 0x3B;
    public const byte HeaderMixerBankChannel = 0x3C;
    public const byte HeaderMixerBankValue = 0x3D;
    public const byte HeaderMixerBankDone = 0x3E;
    public const byte HeaderSetMixerBankValue = 0x3F;

    /// <summary>Protocol level announced in the connect frame.</summary>
    public const int ProtocolLevel = 1;

    /// <summary>
    /// A level of 0 or below sends the empty connect frame instead of a numeric payload.
    /// </summary>
    public static byte[] BuildConnect(int protocolLevel = ProtocolLevel) =>
        protocolLevel > 0 ? BuildTextFrame(HeaderConnect, [Number(protocolLevel)]) : [Start, HeaderConnect, End];

    public static byte[] BuildGetParameters() => [Start, HeaderGetParameters, End];

    public static byte[] BuildUndo() => [Start, HeaderUndo, End];

    public static byte[] BuildRedo() => [Start, HeaderRedo, End];

    // One raw byte argument: the number of steps.
    public static byte[] BuildNextTrack(byte steps) => [Start, HeaderNextTrack, steps, End];

    public static byte[] BuildPreviousTrack(byte steps) => [Start, HeaderPreviousTrack, steps, End];

    public static byte[] BuildNextDevice(byte steps) => [Start, HeaderNextDevice, steps, End];

    public static byte[] BuildPreviousDevice(byte steps) => [Start, HeaderPreviousDevice, steps, End];

    /// <summary>
    /// The index is written as decimal text, so a negative index is sent with a leading '-'.
    /// </summary>
    public static byte[] BuildSelectTrack(int index)
    {
        var frame = new List<byte> { Start, HeaderSelectTrack };
        frame.AddRange(Encoding.ASCII.GetBytes(index.ToString(CultureInfo.InvariantCulture)));
        frame.Add(End);
        return frame.ToArray();
    }

    // One boolean argument as ASCII: 1 = on, 0 = off.
    public static byte[] BuildBypass(bool bypassed) => [Start, HeaderBypass, bypassed ? (byte)'1' : (byte)'0', End];

    /// <summary>Requests the mixer values.</summary>
    public static byte[] BuildGetMixer() => [Start, HeaderGetMixer, End];

    public static byte[] BuildPluginWindow() => [Start, HeaderPluginWindow, End];

    /// <summary>
    /// Uses the mixer target's word as the first field. A target missing from WireName writes an
    /// empty field, which ParseTarget reads back as null.
    /// </summary>
    public static byte[] BuildSetMixerValue(MixerTarget target, int sendIndex, float value)
    {
        var frame = new List<byte> { Start, HeaderSetMixerValue };
        frame.AddRange(Encoding.ASCII.GetBytes(WireName(target)));
        frame.Add(Separator);
        frame.AddRange(Encoding.ASCII.GetBytes(sendIndex.ToString(CultureInfo.InvariantCulture)));
        frame.Add(Separator);
        frame.AddRange(Encoding.ASCII.GetBytes(value.ToString(CultureInfo.InvariantCulture)));
        frame.Add(End);
        return frame.ToArray();
    }

    /// <summary>The names travel as words, not wire codes, wherever a payload spells them out;
    /// ParseTarget below reads them back.</summary>
    public static string WireName(MixerTarget target) => target switch
    {
        MixerTarget.Volume => "volume",
        MixerTarget.Pan => "pan",
        MixerTarget.Send => "send",
        MixerTarget.Mute => "mute",
        MixerTarget.Solo => "solo",
        MixerTarget.MainVolume => "master_volume",
        _ => ""
    };

    static MixerTarget? ParseTarget(string name) => name switch
    {
        "volume" => MixerTarget.Volume,
        "pan" => MixerTarget.Pan,
        "send" => MixerTarget.Send,
        "mute" => MixerTarget.Mute,
        "solo" => MixerTarget.Solo,
        "master_volume" => MixerTarget.MainVolume,
        _ => null
    };

    // 0x3A "firstTrackIndex|count"
    public static byte[] BuildWatchMixerBank(int firstTrackIndex, int count) =>
        BuildTextFrame(HeaderWatchMixerBank, [Number(firstTrackIndex), Number(count)]);

    // 0x3F "trackIndex|target|value"
    public static byte[] BuildSetMixerBankValue(int trackIndex, MixerTarget target, float value) =>
        BuildTextFrame(HeaderSetMixerBankValue, [Number(trackIndex), WireName(target), Number(value)]);

    // 0x2E "trackIndex|deviceIndex" and 0x2F "", or trackIndex|deviceIndex.
    public static byte[] BuildWatchTarget(int trackIndex, int deviceIndex) =>
        BuildTextFrame(HeaderWatchTarget, [Number(trackIndex), Number(deviceIndex)]);

    /// <summary>
    /// The empty payload and the two-index form share header 0x2F and are told apart only by their
    /// length.
    /// </summary>
    public static byte[] BuildUnwatch() => [Start, HeaderUnwatch, End];

    public static byte[] BuildUnwatch(int trackIndex, int deviceIndex) =>
        BuildTextFrame(HeaderUnwatch, [Number(trackIndex), Number(deviceIndex)]);

    public static byte[] BuildSetWatchedParameter(int index, float value) =>
        BuildTextFrame(HeaderSetWatchedParameter, [Number(index), Number(value)]);

    // The same 0x30 told apart by its payload's width (2 = by index, 4 = exact device).
    public static byte[] BuildSetWatchedParameter(int trackIndex, int deviceIndex, int index, float value) =>
        BuildTextFrame(HeaderSetWatchedParameter, [Number(trackIndex), Number(deviceIndex), Number(index), Number(value)]);

    /// <summary>
    /// Invariant culture keeps '.' as the decimal point and avoids group separators regardless of
    /// the machine locale, which matters because '|' is the only separator the parser knows.
    /// </summary>
    static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);
    static string Number(float value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>Frames a body whose payload is fields joined by the protocol separator.</summary>
    static byte[] BuildTextFrame(byte header, IReadOnlyList<string> fields)
    {
        var frame = new List<byte> { Start, header };
        for (var i = 0; i < fields.Count; i++)
        {
            if (i > 0)
            {
                frame.Add(Separator);
            }
            frame.AddRange(Encoding.ASCII.GetBytes(fields[i]));
        }
        frame.Add(End);
        return frame.ToArray();
    }

    public static byte[] BuildSetParameterValue(int index, float value)
    {
        var frame = new List<byte> { Start, HeaderParameterProcessValue };
        frame.AddRange(Encoding.ASCII.GetBytes(index.ToString(CultureInfo.InvariantCulture)));
        frame.Add(Separator);
        frame.AddRange(Encoding.ASCII.GetBytes(value.ToString(CultureInfo.InvariantCulture)));
        frame.Add(End);
        return frame.ToArray();
    }

    /// <summary>
    /// These headers are recognised but produce no message; Parse itself returns null for them, the
    /// same as for an unknown header.
    /// </summary>
    public static bool IsIgnoredHeader(byte header) => header is HeaderPresetInfo or HeaderUndoRedoState;

    public static CubaseInbound? Parse(byte[] frame)
    {
        // A frame needs at least start, header and end; a bare "F0 F7" or a missing end byte is
        // dropped before any slicing.
        if (frame.Length < 3 || frame[0] != Start || frame[^1] != End)
        {
            return null;
        }
        // Strips the start and end bytes, so the header is always the first byte of the body and
        // the payload may be empty.
        var body = frame[1..^1];
        var header = body[0];
        var payload = body[1..];
        try
        {
            return header switch
            {
                HeaderDeviceInfo => ParseDeviceInfo(payload),
                HeaderTrackInfo => ParseTrackInfo(payload),
                HeaderTrackList => ParseTrackList(payload),
                HeaderTrackDevices => ParseTrackDevices(payload),
                HeaderParameterInfo => ParseParameterInfo(payload),
                HeaderParameterInfoBatch => ParseParameterInfoBatch(payload),
                HeaderParameterProcessValue => ParseParameterProcessValue(payload),
                HeaderParameterDisplayValue => ParseParameterDisplayValue(payload),
                HeaderMixerValue => ParseMixerValue(payload),
                HeaderMixerReset => new CubaseMixerReset(),
                HeaderMixerBank => ParseMixerBank(payload),
                HeaderMixerBankChannel => ParseMixerBankChannel(payload),
                HeaderMixerBankValue => ParseMixerBankValue(payload),
                HeaderMixerBankDone => new CubaseMixerBankDone(),
                HeaderDeviceInfoDone => new CubaseDeviceInfoDone(),
                HeaderSendParametersDone => new CubaseSendParametersDone(),
                HeaderNoDeviceSelected => new CubaseNoDeviceSelected(),
                HeaderBypass => ParseBypass(payload),
                HeaderWatchedDeviceInfo => ParseWatchedDeviceInfo(payload),
                HeaderWatchedParameterInfo => ParseWatchedParameterInfo(payload),
                HeaderWatchedParameterInfoBatch => ParseWatchedParameterInfoBatch(payload),
                HeaderWatchedParameterValue => ParseWatchedParameterValue(payload),
                HeaderWatchedDeviceDone => ParseWatchedTarget(payload, true),
                HeaderWatchedDeviceGone => ParseWatchedTarget(payload, false),
                HeaderDriverVersion => new CubaseDriverVersion(Ascii(payload)),
                _ => null // unknown header: ignored for forward compatibility
            };
        }
        catch (Exception exception) when (exception is FormatException or OverflowException)
        {
            // Only the parse failures of the int and float fields are caught; any other exception
            // still propagates to the caller.
            return null;
        }
    }

    static CubaseInbound? ParseDeviceInfo(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 6)
        {
            return null;
        }
        return new CubaseDeviceInfo(
            Ascii(parts[0]), Ascii(parts[1]), Ascii(parts[2]), Ascii(parts[3]), Byte(parts[4]), Byte(parts[5]));
    }

    // HeaderTrackInfo (23): "name|index|type|total" with an optional "color".
    static CubaseInbound? ParseTrackInfo(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 4 && parts.Count != 5)
        {
            return null;
        }
        return new CubaseTrackInfo(
            Ascii(parts[0]), Byte(parts[1]), Byte(parts[2]), Byte(parts[3]), parts.Count == 5 ? ParseColor(parts[4]) : null);
    }

    // "index|name" per track. An empty payload = no tracks at all
    // and must not drop the frame.
    static CubaseInbound? ParseTrackList(byte[] payload)
    {
        var tracks = new List<(int, string)>();
        if (payload.Length > 0)
        {
            var parts = Split(payload);
            // Pairs are consumed while both members exist; an odd trailing field is silently
            // dropped rather than failing the frame.
            for (var i = 0; i + 1 < parts.Count; i += 2)
            {
                tracks.Add((ParseInt(parts[i]), Ascii(parts[i + 1])));
            }
        }
        return new CubaseTrackList(tracks);
    }

    static CubaseInbound? ParseBypass(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 1)
        {
            return null;
        }
        var flag = ParseFlag(parts[0]);
        return flag is not { } bypassed ? null : new CubaseBypass(bypassed);
    }

    // Four fields per device, the first its index;
    // an empty payload means no devices.
    static CubaseInbound? ParseTrackDevices(byte[] payload)
    {
        var devices = new List<CubaseTrackDevice>();
        if (payload.Length > 0)
        {
            var parts = Split(payload);
            // Only complete groups of four are read; a partial trailing group is ignored.
            for (var i = 0; i + 3 < parts.Count; i += 4)
            {
                devices.Add(new CubaseTrackDevice(
                    ParseInt(parts[i]), Ascii(parts[i + 1]), Ascii(parts[i + 2]), Ascii(parts[i + 3])));
            }
        }
        return new CubaseTrackDevices(devices);
    }

    // Both widths (4 and 6 fields) decode to the same record; any other width
    // decodes to null.
    static CubaseInbound? ParseParameterInfo(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 4 && parts.Count != 6)
        {
            return null;
        }
        return ParameterAt(parts, 0, parts.Count);
    }

    // One parameter of 4 or 6 fields starting at the given offset.
    static CubaseParameterInfo ParameterAt(List<byte[]> parts, int at, int stride) => new(
        ParseInt(parts[at]), Ascii(parts[at + 1]), ParseFloat(parts[at + 2]), Ascii(parts[at + 3]),
        stride == 6 ? ParseSteps(parts[at + 4]) : 0, stride == 6 ? ParseFlag(parts[at + 5]) : null);

    /// <summary>
    /// The batch layout is a stride field, 4 or 6, followed by whole groups of that many fields.
    /// For example stride 4 with 8 fields gives two parameters, while 7 fields yields null.
    /// </summary>
    static IReadOnlyList<CubaseParameterInfo>? ParameterBatch(List<byte[]> parts, int first)
    {
        if (parts.Count <= first)
        {
            return null;
        }
        var stride = ParseInt(parts[first]);
        var fields = parts.Count - first - 1;
        // Rejects any stride other than 4 or 6, an empty batch, and a partial trailing group, so
        // ParameterAt never reads past the list.
        if ((stride is not 4 and not 6) || fields == 0 || fields % stride != 0)
        {
            return null;
        }
        var parameters = new List<CubaseParameterInfo>(fields / stride);
        for (var i = first + 1; i < parts.Count; i += stride)
        {
            parameters.Add(ParameterAt(parts, i, stride));
        }
        return parameters;
    }

    static CubaseInbound? ParseParameterInfoBatch(byte[] payload) =>
        ParameterBatch(Split(payload), 0) is { } parameters ? new CubaseParameterInfoBatch(parameters) : null;

    // The target pair, then the same stride and parameters as the plain batch.
    static CubaseInbound? ParseWatchedParameterInfoBatch(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count < 3 || ParameterBatch(parts, 2) is not { } parameters)
        {
            return null;
        }
        // Inbound frames identify the target only by track and device index, so the name is empty
        // and the last value is 0 in every watched record.
        var target = new DawTarget(ParseInt(parts[0]), ParseInt(parts[1]), "", 0);
        return new CubaseWatchedParameterInfoBatch(target, parameters
            .Select(p => new CubaseWatchedParameterInfo(
                target, p.Index, p.Name, p.Value ?? 0, p.DisplayValue ?? "", p.Steps, p.ReadOnly))
            .ToList());
    }

    static CubaseInbound? ParseWatchedDeviceInfo(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 6)
        {
            return null;
        }
        return new CubaseWatchedDeviceInfo(
            new DawTarget(ParseInt(parts[0]), ParseInt(parts[1]), "", 0),
            Ascii(parts[2]), Ascii(parts[3]), Ascii(parts[4]), Ascii(parts[5]));
    }

    static CubaseInbound? ParseWatchedParameterInfo(byte[] payload)
    {
        // 0x32 has two forms: 6 fields (without steps/readOnly) and 8
        // (with them).
        var parts = Split(payload);
        if (parts.Count != 6 && parts.Count != 8) // hosts before steps/readOnly send six fields
        {
            return null;
        }
        return new CubaseWatchedParameterInfo(
            new DawTarget(ParseInt(parts[0]), ParseInt(parts[1]), "", 0),
            ParseInt(parts[2]), Ascii(parts[3]), ParseFloat(parts[4]), Ascii(parts[5]),
            // 0 when absent
            parts.Count == 8 ? ParseSteps(parts[6]) : 0,
            parts.Count == 8 ? ParseFlag(parts[7]) : null);
    }

    static CubaseInbound? ParseWatchedParameterValue(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 6)
        {
            return null;
        }
        return new CubaseWatchedParameterValue(
            new DawTarget(ParseInt(parts[0]), ParseInt(parts[1]), "", 0),
            ParseInt(parts[2]), Ascii(parts[3]), ParseFloat(parts[4]), Ascii(parts[5]));
    }

    static CubaseInbound? ParseWatchedTarget(byte[] payload, bool done)
    {
        var parts = Split(payload);
        if (parts.Count != 2)
        {
            return null;
        }
        var target = new DawTarget(ParseInt(parts[0]), ParseInt(parts[1]), "", 0);
        return done ? new CubaseWatchedDeviceDone(target) : new CubaseWatchedDeviceGone(target);
    }

    static CubaseInbound? ParseParameterProcessValue(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 3)
        {
            return null;
        }
        return new CubaseParameterProcessValue(ParseInt(parts[0]), Ascii(parts[1]), ParseFloat(parts[2]));
    }

    static CubaseInbound? ParseParameterDisplayValue(byte[] payload)
    {
        var parts = Split(payload);
        if (parts.Count != 3)
        {
            return null;
        }
        return new CubaseParameterDisplayValue(ParseInt(parts[0]), Ascii(parts[1]), Ascii(parts[2]));
    }

    static CubaseInbound? ParseMixerValue(byte[] payload)
    {
        var parts = Split(payload);
        // An unknown target word yields null just like a wrong field count, rather than throwing.
        if (parts.Count != 6 || ParseTarget(Ascii(parts[0])) is not { } target)
        {
            return null;
        }
        return new CubaseMixerValue(
            target, ParseInt(parts[1]), ParseFloat(parts[2]), Ascii(parts[3]), Ascii(parts[4]), ParseInt(parts[5]) != 0);
    }

    // Two integer fields.
    static CubaseInbound? ParseMixerBank(byte[] payload)
    {
        var parts = Split(payload);
        return parts.Count == 2 ? new CubaseMixerBank(ParseInt(parts[0]), ParseInt(parts[1])) : null;
    }

    // "index|name"
    static CubaseInbound? ParseMixerBankChannel(byte[] payload)
    {
        var parts = Split(payload);
        return parts.Count == 2 ? new CubaseMixerBankChannel(ParseInt(parts[0]), Ascii(parts[1])) : null;
    }

    // "trackIndex|target|value|display|availability"; only volume, pan, mute
    // and solo are bank targets.
    static CubaseInbound? ParseMixerBankValue(byte[] payload)
    {
        var parts = Split(payload);
        // A recognised word such as "send" or "master_volume" still fails here, because bank
        // values cover only the four per-channel targets.
        if (parts.Count != 5 || ParseTarget(Ascii(parts[1])) is not { } target ||
            target is not (MixerTarget.Volume or MixerTarget.Pan or MixerTarget.Mute or MixerTarget.Solo))
        {
            return null;
        }
        return new CubaseMixerBankValue(
            ParseInt(parts[0]), target, ParseFloat(parts[2]), Ascii(parts[3]),
            ParseInt(parts[4]) != 0);
    }

    static string Ascii(byte[] bytes) => Encoding.ASCII.GetString(bytes);

    /// <summary>Exactly six hex digits, nothing else; anything else yields null.</summary>
    static int? ParseColor(byte[] bytes)
    {
        var text = Ascii(bytes);
        // The length check rejects short or prefixed forms such as "0xFF00", and the hex parse
        // rejects any non-hex digit. For example "FF8000" gives 16744448.
        return text is { Length: 6 } && int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var color)
            ? color
            : null;
    }

    /// <summary>0 when absent, unparsable or below 2.</summary>
    static int ParseSteps(byte[] bytes) =>
        int.TryParse(Ascii(bytes), CultureInfo.InvariantCulture, out var steps) && steps >= 2 ? steps : 0;

    /// <summary>
    /// Only the exact texts "1" and "0" count; anything else, including "true" or an empty field,
    /// gives null.
    /// </summary>
    static bool? ParseFlag(byte[] bytes) => Ascii(bytes) switch
    {
        "1" => true,
        "0" => false,
        _ => null,
    };

    /// <summary>
    /// Reads a raw binary byte rather than decimal text: only the first byte counts, and an empty
    /// field gives 0. For example the field "5" yields 53, not 5.
    /// </summary>
    static int Byte(byte[] bytes) => bytes.Length == 0 ? 0 : bytes[0];

    static int ParseInt(byte[] bytes) => int.Parse(Ascii(bytes), CultureInfo.InvariantCulture);

    static float ParseFloat(byte[] bytes) => float.Parse(Ascii(bytes), CultureInfo.InvariantCulture);

    /// <summary>
    /// Splits on every separator with no escaping, so a name containing '|' shifts every later
    /// field and usually changes the field count, e.g. "a||b" gives three fields with an empty
    /// middle one. An empty source still yields one empty field, never zero fields.
    /// </summary>
    static List<byte[]> Split(byte[] source)
    {
        var fields = new List<byte[]>();
        var start = 0;
        for (var i = 0; i < source.Length; i++)
        {
            if (source[i] == Separator)
            {
                fields.Add(source[start..i]);
                start = i + 1;
            }
        }
        // The tail after the last separator is always added, so a trailing '|' produces an empty
        // final field.
        fields.Add(source[start..]);
        return fields;
    }
}
