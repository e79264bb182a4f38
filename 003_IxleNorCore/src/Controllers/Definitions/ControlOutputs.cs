/*
 * builds the writes that show one control's state: a feedback value message and whatever color
 * messages MessagesFor returns, each tagged with the OutputPart it drives. also declares the
 * definition-error exception, which carries every error found.
 */
using IxleNor.Core.Controls;

namespace IxleNor.Core.Controllers.Definitions;

public sealed class InvalidControllerDefinitionException(string message, IReadOnlyList<string> errors) : Exception(message)
{
    public IReadOnlyList<string> Errors { get; } = errors;
}

public readonly record struct OutputMessage(OutputPart Part, byte[] Bytes);

/// Builds the writes for a control's current state.
public static class ControlOutputs
{
    public static IReadOnlyList<OutputMessage> For(ControlDefinition control, double? value, uint? color)
    {
        var messages = new List<OutputMessage>(3);

        if (control.Feedback is { } feedback)
        {
            // a null value is shown as 0, so any control with feedback always gets a value write.
            messages.Add(ValueShown(feedback, CcValue.FromNormalized(value ?? 0)));
        }
        if (control.Color is { } color_)
        {
            messages.AddRange(color_.MessagesFor(color, (byte)control.OutputAddress, (byte)control.Input.Number));
        }
        return messages;
    }

    /// Value shown through the feedback binding.
    public static OutputMessage ValueShown(MidiBinding feedback, byte value)
        => new(OutputPart.Value, feedback.Message(value));
}
