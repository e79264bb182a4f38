using IxleNor.Core.Controls;
using IxleNor.Core.Daw.Cubase;
using IxleNor.Core.Plugins;

namespace IxleNor.Core.Parameters;

/// <summary>
/// The overlay adaptation: turns a DAW's reported <c>params/list</c> shape
/// into <see cref="Parameter"/> / <see cref="ParameterMapping"/> - the
/// persistent types the save pipeline was already written against, so Garrotia
/// runs the same save/control pipeline with no parallel storage path.
/// </summary>
public static class LiveParameterInference
{
    /// <summary>
    /// Matches the StringLength(64) limit on Parameter.UniqueId.
    /// </summary>
    private const int MaxUniqueIdLength = 64;

    /// <summary>
    /// Names the overlay matches exactly to detect bypass across every DAW.
    /// Exact rather than substring (a "Bypass Mix" or "LegacyEnabled" control
    /// is a real parameter), and case-insensitive.
    /// </summary>
    private static readonly string[] BypassNames = ["Device On", "Bypass", "Enabled"];

    public static bool IsBypassName(string name) => BypassNames.Contains(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The <c>UniqueId</c> for an already-assigned index. <c>params/list</c>
    /// carries a name and nothing that must be unique, so the index is the
    /// tiebreak: "Mic 1 Gain", "Mic 2 Gain", ... The name is clipped so the
    /// result fits in 64 chars.
    /// </summary>
    public static string UniqueIdFor(int index, string name)
    {
        var suffix = index.ToString();
        var maxName = MaxUniqueIdLength - suffix.Length;
        // Example: a 70-char name at index 12 keeps its first 62 chars, then "12". Names that
        // differ only after the clip can still share a UniqueId when their indexes match.
        return name.Length > maxName ? name[..maxName] + suffix : name + suffix;
    }

    /// <summary>
    /// For native Cubase plugins, a parameter is read-only when its name is
    /// one of the <see cref="CubaseReadOnlyParameterFilter"/> entries; other
    /// formats are never read-only by name.
    /// </summary>
    public static bool IsReadOnly(PluginFormat format, string pluginName, string parameterName) =>
        format == PluginFormat.CubaseInternal
        && CubaseReadOnlyParameterFilter.IsReadOnly(pluginName, parameterName);

    /// <inheritdoc cref="CubaseSwitchParameterFilter" />
    public static bool IsSwitch(PluginFormat format, string pluginName, string parameterName) =>
        format == PluginFormat.CubaseInternal
        && CubaseSwitchParameterFilter.IsSwitch(pluginName, parameterName);

    /// <summary>
    /// Builds the persistent column from a reported entry.
    /// <para>
    /// A parameter is discrete when it is quantized, declares two or more
    /// steps, is a pinned switch (<see cref="IsSwitch"/>) or has a bypass
    /// name. A declared read-only flag wins over the name heuristics.
    /// </para>
    /// </summary>
    public static Parameter ToParameter(
        PluginFormat format,
        string pluginName,
        int index,
        string name,
        float min,
        float max,
        bool quantized,
        int reportedSteps = 0,
        bool? reportedReadOnly = null
    )
    {
        var bypass = IsBypassName(name);
        // A declared count of 0 or 1 is treated as undeclared.
        var reportedQuantized = reportedSteps >= 2;
        var boolean = quantized || reportedQuantized || IsSwitch(format, pluginName, name);
        // A declared count wins. Otherwise a stepped or bypass parameter takes
        // its count from the rounded range (at least two values, at most
        // 16384), and a continuous one declares none: 0 means "not declared;
        // the adoption chain decides".
        var steps = reportedQuantized
            ? ClampSteps(reportedSteps)
            : boolean || bypass ? StepsFromRange(min, max)
            : 0;
        // Discrete is true for bypass names even when nothing is quantized, so a bypass always
        // gets a range-derived step count.
        var param = new Parameter
        {
            Index = index,
            // Assigned, never derived from Name: the column has no order or
            // uniqueness guarantee, and identity must not depend on it.
            UniqueId = UniqueIdFor(index, name),
            Name = name,
            AlternateName = "",
            Steps = steps,
            Discrete = boolean || bypass,
            Boolean = steps == 2,
            Automatable = !(reportedReadOnly ?? IsReadOnly(format, pluginName, name)),
            Bypass = bypass,
            Orientation = "",
            Unit = "",
            DefaultValue = "",
            ValueStrings = [],
        };
        return param;
    }

    /// <summary>
    /// Maps the automatable parameters, in index order.
    /// </summary>
    public static List<ParameterMapping> ToMappings(IEnumerable<Parameter> parameters) =>
        parameters.Where(p => p.Automatable).OrderBy(p => p.Index).Select(ToMapping).ToList();

    public static ParameterMapping ToMapping(Parameter parameter)
    {
        // Steps is at most 16384, from ClampSteps, so the ushort cast does not truncate. Assigning
        // through the setter also sets CurrentSteps.
        var mapping = new ParameterMapping { Parameter = parameter, Steps = (ushort)parameter.Steps };
        if (parameter.Bypass)
        {
            mapping.ControlType = ControlType.Bypass;
            // Set before inference so InferControlBehaviorType leaves a bypass mapping's control
            // type alone.
            mapping.DeviceIndex = -1; // the fixed MetaParameter sentinel
        }

        // The reference rail sequence: the Steps setter, then
        // InferTypesFromAbletonNativeParameter.
        mapping.InferTypesFromAbletonNativeParameter();
        return mapping;
    }

    /// <summary>
    /// The whole-range count: rounded endpoints, at least two values, at most
    /// 16384 so a sweep stays fine-grained.
    /// </summary>
    private static int StepsFromRange(float min, float max) =>
        ClampSteps((int)Math.Round(max) - (int)Math.Round(min) + 1);

    // Clamps a count to at least two values and at most the continuous
    // resolution.
    private static int ClampSteps(int count) =>
        Math.Clamp(count, 2, ParameterMapping.ContinuousSteps);
}
