namespace IxleNor.Core.Parameters;

/// <summary>
/// One parameter as a DAW reports it: <c>params/list</c> includes a
/// <c>value</c>, so <see cref="LiveParameterSet"/> is both the descriptors and
/// the live state at once. <see cref="LiveParameterInference"/> adapts it into
/// the persistent parameter types.
/// </summary>
public record LiveParam(
    int Id,
    string Name,
    float Value,
    float Min,
    float Max,
    string DisplayValue,
    bool Quantized = false,
    bool Enabled = true,
    int Steps = 0,
    bool? ReadOnly = null
)
{
    /// <summary>0 at <see cref="Min"/>, 1 at <see cref="Max"/>.</summary>
    public double Normalized => Max > Min ? (double)(Value - Min) / (Max - Min) : 0d;
}
