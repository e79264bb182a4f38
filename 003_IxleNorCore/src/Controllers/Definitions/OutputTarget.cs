/*
 * targets turn an OutputFields bundle into bytes; ChannelTarget sends only the value through its
 * binding and ignores the rest. TemplateToken holds either a literal byte or a field placeholder.
 */
using IxleNor.Core.Controls;

namespace IxleNor.Core.Controllers.Definitions;

public abstract record OutputTarget
{
    /// Bytes for a value and a color.
    public abstract byte[] Build(OutputFields fields);
}

public readonly record struct OutputFields(byte Value, byte R, byte G, byte B, byte Address, byte Number);

public sealed record ChannelTarget(MidiBinding Binding) : OutputTarget
{
    public override byte[] Build(OutputFields fields) => Binding.Message(fields.Value);
}

public readonly record struct TemplateToken(byte Literal, TemplateField? Field = null);
