namespace IxleNor.Core.Profiles;

/// <summary>
/// Flags for controlling which profile relationships are eagerly loaded
/// </summary>
[Flags]
public enum ProfileIncludes
{
    /// <summary>
    /// Load only the Profile entity, no related data
    /// </summary>
    None = 0,

    /// <summary>
    /// Include pages relationship
    /// </summary>
    Pages = 1 << 0,
    
    /// <summary>
    /// Include parameter mappings relationship
    /// </summary>
    ParameterMappings = 1 << 1,

    /// <summary>
    /// Include parameters in parameter mappings relationship
    /// </summary>
    Parameters = 1 << 2,

    /// <summary>
    /// Include all related data (pages, mappings, parameters)
    /// </summary>
    All = Pages | ParameterMappings | Parameters
}
