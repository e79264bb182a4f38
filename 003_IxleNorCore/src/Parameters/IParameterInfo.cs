namespace IxleNor.Core.Parameters;

/// <summary>
/// Read-only view of a parameter's current state.
/// </summary>
public interface IParameterInfo
{
    int Id { get; }
	string Name { get; } // User defined parameter name
	float Value { get; } // Normalized value
	string DisplayValue { get; }
}
