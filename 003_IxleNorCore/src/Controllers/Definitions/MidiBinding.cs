namespace IxleNor.Core.Controllers.Definitions;

/// <summary>One MIDI message a control can produce or be lit by.</summary>
/// <param name="Type">A Control Change or a Note.</param>
/// <param name="Channel">One-based, 1–16.</param>
/// <param name="Number">The CC number or the note number.</param>
public readonly record struct MidiBinding(MidiMessageType Type, int Channel, int Number)
{
    /// <summary>The three bytes this binds as: one of them takes a value.</summary>
    public byte[] Message(byte value) =>
    [
        (byte)((Type == MidiMessageType.NoteOn ? 0x90 : 0xB0) | (Channel - 1)),
        (byte)Number,
        value,
    ];
}
