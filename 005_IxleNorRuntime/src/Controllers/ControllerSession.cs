/*
 * Listens on a MIDI input port and forwards Control Change messages to the DAW as normalized
 * parameter changes. StartAsync builds two lookup tables, starts the consumer loop and opens the
 * port. It maps a (channel, CC) pair to a knob index, and a page-relative absolute slot index to a
 * parameter index. The native callback resolves each message through these tables and queues it in
 * a bounded channel. ProcessEventsAsync drains that channel one message at a time.
 */
using System.Runtime.InteropServices;
using System.Threading.Channels;
using IxleNor.Core.Controllers;
using IxleNor.Core.Daw;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;
using IxleNor.MidiExplorer.Interop;

namespace IxleNor.Runtime.Controllers;

public class ControllerSession : IDisposable
{
    private readonly IDawService _daw;
    private nint _midiIn;
    /// <summary>
    /// Kept in a field so the delegate handed to native code is not garbage-collected while the
    /// port is open.
    /// </summary>
    private RtMidiNative.RtMidiCallback? _callback;
    private Dictionary<(int Channel, int CC), int> _ccToKnobIndex = new();
    private Dictionary<int, int> _absoluteIndexToParameterIndex = new();
    private int _slotsPerPage;
    private int _currentPage;

    /// <summary>
    /// Holds 64 events and drops the oldest when full, so a fast knob sweep never blocks the MIDI
    /// callback. Only the newest values survive a burst.
    /// </summary>
    private readonly Channel<(int ParameterIndex, float Value)> _events =
        Channel.CreateBounded<(int, float)>(new BoundedChannelOptions(64)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true
        });

    private CancellationTokenSource? _cts;

    public ControllerSession(IDawService daw)
    {
        _daw = daw;
    }

    public Task StartAsync(
        uint portIndex,
        ControllerDevice device,
        IReadOnlyList<TranslatedProfileSlot> slots,
        IReadOnlyList<Parameter> parameters)
    {
        var parameterIndexById = parameters.ToDictionary(p => p.Id, p => p.Index);

        // If any slot has a row, knobs are ordered by row and then column, with missing positions
        // last. Otherwise they are ordered by channel and then CC number. A slot's position in
        // this order is its knob index.
        var hasPositions = device.Slots.Any(s => s.Row.HasValue);
        var cvSlots = device.Slots
            .Where(s => s.MessageType == MidiMessageType.ControlChange)
            .OrderBy(s => hasPositions ? s.Row ?? int.MaxValue : s.Channel)
            .ThenBy(s => hasPositions ? s.Column ?? int.MaxValue : s.Number)
            .ToList();

        // Two CC slots with the same channel and number make ToDictionary throw.
        _ccToKnobIndex = cvSlots
            .Select((slot, i) => (slot.Channel, slot.Number, Index: i))
            .ToDictionary(x => (x.Channel, x.Number), x => x.Index);

        // Profile slots whose parameter id is not among the given parameters are left out.
        _absoluteIndexToParameterIndex = slots
            .Where(s => parameterIndexById.ContainsKey(s.ParameterId))
            .ToDictionary(s => s.AbsoluteIndex, s => parameterIndexById[s.ParameterId]);

        // For example, 2 rows by 4 columns gives 8 slots per page. Without both dimensions, the
        // page size is the number of CC slots.
        _slotsPerPage = device.LayoutRows.HasValue && device.LayoutColumns.HasValue
            ? device.LayoutRows.Value * device.LayoutColumns.Value
            : cvSlots.Count;

        var unmapped = slots.Count - _absoluteIndexToParameterIndex.Count;
        if (unmapped > 0)
            Console.WriteLine(
                $"  [WARN] {unmapped}/{slots.Count} profile slots could not be matched to local parameters (UniqueId mismatch?)");

        _cts = new CancellationTokenSource();
        _ = ProcessEventsAsync(_cts.Token);

        _midiIn = RtMidiNative.rtmidi_in_create_default();
        _callback = OnMidiMessage;
        RtMidiNative.rtmidi_open_port(_midiIn, portIndex, "Tallavik");
        RtMidiNative.rtmidi_in_set_callback(_midiIn, _callback, nint.Zero);
        RtMidiNative.rtmidi_in_ignore_types(_midiIn, true, true, true);

        return Task.CompletedTask;
    }

    private void OnMidiMessage(double timestamp, nint messagePtr, nuint messageSize, nint userData)
    {
        // A Control Change needs three bytes: status, controller number and value.
        var size = (int)messageSize.ToUInt32();
        if (size < 3)
            return;

        var data = new byte[size];
        Marshal.Copy(messagePtr, data, 0, size);

        // The upper nibble 0xB0 marks Control Change. The lower nibble holds the channel as 0–15,
        // which becomes 1–16 below.
        var status = (byte)(data[0] & 0xF0);
        if (status != 0xB0)
            return;

        var channel = (data[0] & 0x0F) + 1;
        var cc = data[1];
        var value7 = data[2];

        if (!_ccToKnobIndex.TryGetValue((channel, cc), out var knobIndex))
            return;

        // For example, page 1 with 8 slots per page and knob 3 gives absolute index 11.
        var absoluteIndex = _currentPage * _slotsPerPage + knobIndex;

        if (!_absoluteIndexToParameterIndex.TryGetValue(absoluteIndex, out var parameterIndex))
            return;

        // Scales 0–127 to 0–1; for example, 64 becomes about 0.504.
        var value = value7 / 127f;
        _events.Writer.TryWrite((parameterIndex, value));
    }

    private async Task ProcessEventsAsync(CancellationToken ct)
    {
        await foreach (var (parameterIndex, value) in _events.Reader.ReadAllAsync(ct))
        {
            Console.WriteLine($"[→ {_daw.DawType}] param[{parameterIndex}] = {value:F3}");
            // Every change is sent to track 0, device 0.
            await _daw.SendParameterChangeAsync(trackIndex: 0, deviceIndex: 0, absoluteIndex: parameterIndex, normalizedValue: value);
        }
    }

    public void Dispose()
    {
        // The native callback is cancelled before the port is closed and freed. The injected DAW
        // service is disposed here too.
        _callback = null;
        if (_midiIn != nint.Zero)
        {
            RtMidiNative.rtmidi_in_cancel_callback(_midiIn);
            RtMidiNative.rtmidi_close_port(_midiIn);
            RtMidiNative.rtmidi_in_free(_midiIn);
            _midiIn = nint.Zero;
        }

        _events.Writer.TryComplete();
        _cts?.Cancel();
        _cts?.Dispose();
        _daw.Dispose();
    }
}
