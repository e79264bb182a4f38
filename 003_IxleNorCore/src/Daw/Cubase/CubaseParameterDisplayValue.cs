namespace IxleNor.Core.Daw.Cubase;

///<inheritdoc />
public sealed record CubaseParameterDisplayValue(int Index, string Name, string DisplayValue) : CubaseInbound;
