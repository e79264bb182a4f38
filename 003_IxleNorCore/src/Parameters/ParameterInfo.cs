using System.Text.Json.Serialization;
using IxleNor.Core.Serialization;

namespace IxleNor.Core.Parameters;

/// <summary>
/// The full params/list entry, including range, quantisation, steps and read-only.
/// </summary>
public class ParameterInfo : IParameterInfo
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public float Min { get; set; }
    public float Max { get; set; }
    public float Value { get; set; }
    public string DisplayValue { get; set; } = "";

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool Enabled { get; set; }

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool Quantized { get; set; }

    /// <summary>The DAW's declared stepped-value count (0 = not declared).</summary>
    public int Steps { get; set; }

    /// <summary>The DAW's declared read-only flag verbatim; null = the name
    /// heuristics decide (<see cref="LiveParameterInference.IsReadOnly"/>).</summary>
    public bool? ReadOnly { get; set; }
}
