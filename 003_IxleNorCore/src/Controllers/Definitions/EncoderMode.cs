/*
 * encoder reporting modes: one absolute, three relative encodings.
 */
namespace IxleNor.Core.Controllers.Definitions;

public enum EncoderMode { Absolute, RelativeTwosComplement, RelativeBinaryOffset, RelativeSignedBit }
