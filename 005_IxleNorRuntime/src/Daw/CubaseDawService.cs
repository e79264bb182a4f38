/*
 * Sends DAW commands as SysEx frames over a virtual MIDI output port that the constructor opens
 * through RtMidi. If creating or opening the port reports an error, the constructor throws
 * InvalidOperationException with that error text. Each public send builds its frame and passes it
 * to Send. Under one lock, Send rejects a freed port, writes the connect frame before the first
 * command only, then writes the command. Dispose frees the native handle under the same lock and
 * zeroes it, which is what makes any later send throw ObjectDisposedException.
 */
using IxleNor.Core.Daw;
using IxleNor.Core.Daw.Cubase;
using IxleNor.MidiExplorer.Interop;

namespace IxleNor.Runtime.Daw;

/// <summary>
/// The connection to Cubase: a virtual MIDI output that Tallavik's MIDI Remote script listens to,
/// carrying <see cref="CubaseSysex"/> frames. The connect frame goes ahead of the first command.
/// </summary>
public sealed class CubaseDawService : IDawService
{
    public const string PortName = "Tallavik";

    private readonly Lock _gate = new();
    private nint _midiOut;
    private bool _connected;

    public CubaseDawService(string portName = PortName)
    {
        _midiOut = RtMidiNative.rtmidi_out_create_default();
        if (!RtMidiNative.TryGetError(_midiOut, out string error))
        {
            RtMidiNative.rtmidi_open_virtual_port(_midiOut, portName);
            if (!RtMidiNative.TryGetError(_midiOut, out error))
                return;
        }

        // The handle is freed before the throw, so a failed constructor leaves no native output
        // open.
        Dispose();
        throw new InvalidOperationException($"Could not open the MIDI port '{portName}': {error}");
    }

    public DawType DawType => DawType.Cubase;

    public Task SendParameterChangeAsync(int trackIndex, int deviceIndex, int absoluteIndex, float normalizedValue) =>
        Send(CubaseSysex.BuildSetWatchedParameter(trackIndex, deviceIndex, absoluteIndex, normalizedValue));

    public Task SendUndoAsync() => Send(CubaseSysex.BuildUndo());

    public Task SendRedoAsync() => Send(CubaseSysex.BuildRedo());

    private Task Send(byte[] frame)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_midiOut == nint.Zero, this);
            if (!_connected)
            {
                byte[] connect = CubaseSysex.BuildConnect();
                RtMidiNative.rtmidi_out_send_message(_midiOut, connect, (nuint)connect.Length);
                // The flag is never cleared, not even by Dispose, so the connect frame goes out at
                // most once per instance.
                _connected = true;
            }

            RtMidiNative.rtmidi_out_send_message(_midiOut, frame, (nuint)frame.Length);
        }

        // All writing happened synchronously above, so the returned task is already complete and
        // an awaiting caller continues at once.
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_midiOut != nint.Zero)
                RtMidiNative.rtmidi_out_free(_midiOut);
            _midiOut = nint.Zero;
        }
    }
}
