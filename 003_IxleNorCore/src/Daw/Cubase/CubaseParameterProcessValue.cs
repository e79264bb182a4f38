namespace IxleNor.Core.Daw.Cubase;

///<inheritdoc />
public sealed record CubaseParameterProcessValue(int Index, string Name, float Value) : CubaseInbound;
