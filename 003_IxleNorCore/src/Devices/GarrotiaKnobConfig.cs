using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Devices;

/// <summary>What one knob's parameter means on the device — its step count and behavior.</summary>
public readonly record struct GarrotiaKnobConfig(ushort Steps, ControlBehaviorType Behavior)
{
    /// <summary>A continuously endless knob — the fallback when a parameter carries no step count.</summary>
    public static GarrotiaKnobConfig Continuous { get; } = new(97, ControlBehaviorType.Continuous);

    /// <summary>Builds the reported configuration from a mapped parameter.</summary>
    public static GarrotiaKnobConfig FromParameter(Parameter parameter, ControlType controlType)
    {
        // Steps are cast straight to ushort, so values above 65535 wrap before the later clamp
        // sees them.
        var mapping = new ParameterMapping
        {
            Parameter = parameter,
            Steps = (ushort)parameter.Steps,
            ControlType = controlType
        };
        // Inference may rewrite ControlType and the behavior, so both are read from the mapping
        // afterwards, not from the arguments.
        mapping.InferTypesFromAbletonNativeParameter();

        // A button is always treated as discrete, whatever the parameter reports.
        var behavior = mapping.ControlType == ControlType.Button
            ? ControlBehaviorType.Discrete
            : mapping.ControlBehaviorType;

        // Other behaviors carry no meaningful step count and get the 97-step default.
        if (behavior is not (ControlBehaviorType.Continuous or ControlBehaviorType.Discrete))
            return new GarrotiaKnobConfig(97, behavior);

        // The result is held to 2..97. For example, 1 becomes 2 and 300 becomes 97.
        var steps = Math.Clamp((int)mapping.Steps, 2, 97);
        return new GarrotiaKnobConfig((ushort)steps, behavior);
    }

    /// <summary>The configuration with its step count raised for fine-tuning.</summary>
    /// <remarks>
    /// Only continuously-reported parameters honour the setting. Sub-step resolution is
    /// produced host-side by interpolating that many host writes per device step.
    /// </remarks>
    public GarrotiaKnobConfig WithFineTuning(FineTuningGranularity granularity)
    {
        // Only the continuous behavior is refined; the others, discrete included, keep their
        // configuration unchanged.
        if (Behavior is not ControlBehaviorType.Continuous)
            return this;

        var divisions = granularity switch
        {
            FineTuningGranularity.Coarse => 4,
            FineTuningGranularity.Medium => 25,
            FineTuningGranularity.Fine => 100,
            _ => 25
        };

        // 96 device intervals times the divisions, plus the endpoint. Medium gives 96*25+1 = 2401
        // steps.
        var target = 96 * divisions + 1;
        // Steps are only ever raised, never lowered, so a coarser setting keeps an already finer
        // count.
        return target > Steps ? this with { Steps = (ushort)target } : this;
    }
}
