/*
 * Pairs a feedback type with an untyped, nullable payload, both settable.
 */
namespace IxleNor.Core.Daw;

public class FeedbackMessage
{
    public FeedbackType Type { get; set; }

    public object? Data { get; set; }
}
