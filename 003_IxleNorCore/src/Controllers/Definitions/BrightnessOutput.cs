namespace IxleNor.Core.Controllers.Definitions;

// A brightness follow-up accompanying a ColorOutput: `Message` builds the message, carrying
// `On` while there is a color and `Off` when there isn't.
public sealed record BrightnessOutput(MidiBinding Message, byte On, byte Off);
