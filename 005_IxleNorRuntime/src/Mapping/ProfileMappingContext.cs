/*
 * Holds the inputs, intermediate text, slot layout and outcome of one run that maps a plugin's
 * parameters onto a control grid. Plugin, parameter list and grid size are init-only, so they are
 * fixed once the context is created; every other property stays settable for whatever fills it in
 * later.
 */
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Mapping;

public class ProfileMappingContext
{
    public Plugin                   Plugin        { get; init; } = null!;
    public IReadOnlyList<Parameter> AllParameters { get; init; } = [];
    public int                      Rows          { get; init; }
    public int                      Cols          { get; init; }
    /// <summary>
    /// Recomputed on every read from the grid size: 2 rows of 8 columns give 16 slots, and a zero
    /// in either dimension gives no slots at all.
    /// </summary>
    public int                      Capacity        => Rows * Cols;

    public string? ControllerName      { get; set; }
    public string? GlobalMappingRules  { get; set; }
    public string? NamingConventions   { get; set; }
    public string? PluginRules         { get; set; }

    /// <summary>
    /// Starts empty rather than null, like AllParameters and SlotAssignment, so code that iterates
    /// these lists needs no null check.
    /// </summary>
    public IReadOnlyList<Parameter> MappableParameters { get; set; } = [];

    public int[]  SlotAssignment { get; set; } = [];

    /// <summary>
    /// False until something explicitly marks the run as valid; FailureReason and Result are left
    /// null by default.
    /// </summary>
    public bool   IsValid        { get; set; } = false;
    public string? FailureReason { get; set; }
    public Profile? Result       { get; set; }
}
