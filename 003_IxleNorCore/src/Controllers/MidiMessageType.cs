namespace IxleNor.Core.Controllers;

/// <summary>
/// The family of a MIDI message.
/// </summary>
public enum MidiMessageType
{
    /// <summary>
    /// Members have implicit values counting up from 0, so reordering them changes any stored
    /// integers.
    /// </summary>
    ControlChange,
    NoteOn,
    NoteOff,
    PitchWheel,
    ChannelAftertouch,
    PolyAftertouch,
    ProgramChange,
}
