/*
 * Lighter counterpart of ParameterInfo: id, name, value and display text, without range,
 * quantization, steps or read-only flag.
 */
using System.Text.Json.Serialization;
using IxleNor.Core.Serialization;

namespace IxleNor.Core.Parameters;

public class ParameterInfoSimple : IParameterInfo
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public float Value { get; set; }
    public string DisplayValue { get; set; } = "";

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool Enabled { get; set; }
    public bool HasDisplayValue { get; set; } = true;
}
