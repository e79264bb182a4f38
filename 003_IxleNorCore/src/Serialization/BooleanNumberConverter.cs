using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxleNor.Core.Serialization;

/// <summary>
/// Reads a flag sent as a number (0 is false, anything else true) or as true/false, and
/// writes it back as 0 or 1.
/// </summary>
public class BooleanNumberConverter : JsonConverter<bool>
{
    public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.TokenType switch
        {
            JsonTokenType.True => true,
            JsonTokenType.False => false,
            JsonTokenType.Number => reader.GetDouble() != 0,
            _ => throw new JsonException($"Expected a number or a boolean, got {reader.TokenType}.")
        };

    public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value ? 1 : 0);
}
