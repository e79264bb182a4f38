namespace IxleNor.Core.Daw.Cubase;

///<inheritdoc />
public sealed record CubaseParameterInfo(int Index, string Name, float? Value, string DisplayValue, int Steps = 0, bool? ReadOnly = null) : CubaseInbound;

///<inheritdoc />
public sealed record CubaseParameterInfoBatch(IReadOnlyList<CubaseParameterInfo> Parameters) : CubaseInbound;
