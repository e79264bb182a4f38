using System.ComponentModel.DataAnnotations.Schema;
using IxleNor.Core.Controls;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.Parameters;

public class ParameterMapping : IParameterMapping
{
    /// <summary>
    /// Continuous resolution and the upper clamp used by LiveParameterInference.
    /// </summary>
    public const ushort ContinuousSteps = 16384;

    public int Id { get; set; }
    public int ParameterId { get; set; }
    public Parameter Parameter { get; set; }
    public int ProfilePageId { get; set; }
    public ProfilePage ProfilePage { get; set; }
    public int DeviceIndex { get; set; }
    public ControlType ControlType { get; set; }
    public ControlBehaviorType ControlBehaviorType { get; set; }
    private ushort _steps;

    public ushort Steps
    {
        get => _steps;
        set
        {
            _steps = value;
            // CurrentSteps is the highest stepped index, capped at 96. Example: Steps 2 gives 1,
            // 16384 gives 96. Steps 0 wraps to 65535 through the ushort cast.
            CurrentSteps = (ushort)(Math.Min(_steps, (ushort)97) - 1);
        }
    }
    public float MinValue { get; set; }
    public float MaxValue { get; set; } = 1.0f;

    [NotMapped]
    public DeviceValue DeviceValue { get; set; } = new DeviceValue();

    [NotMapped]
    public bool DeviceValueDirty { get; set; }

    [NotMapped]
    public ushort CurrentSteps { get; set; }

    public void UpdateDeviceValue() =>
        DeviceValue.CalculateValue(CurrentSteps, 0);

    public void ConfigureFromDeviceValue() =>
        DeviceValue.CalculateSteppedValue(CurrentSteps);

    /// <summary>
    /// Infers control type and behaviour from step count: two steps make a
    /// toggle button; anything else is a knob, with pan behaviour for a "pan"
    /// name and discrete behaviour below 32 steps.
    /// </summary>
    public void InferControlBehaviorType()
    {
        if (ControlType == ControlType.Bypass)
        {
            return;
        }

        if (Steps == 2)
        {
            ControlType = ControlType.Button;
            ControlBehaviorType = ControlBehaviorType.Toggle;
        }
        else
        {
            ControlType = ControlType.Knob;
            // Culture-sensitive substring match, so "Expand" or "Panorama" also take pan
            // behaviour.
            if (Parameter.Name.Contains("pan", StringComparison.CurrentCultureIgnoreCase))
            {
                ControlBehaviorType = ControlBehaviorType.Pan;
            }
            else if (Steps < 32)
            {
                ControlBehaviorType = ControlBehaviorType.Discrete;
            }
        }
    }

    /// <summary>
    /// Migrated from the reference InferTypesFromAbletonNativeParameter. When
    /// Steps were pre-set (by CopyFrom), re-apply them and skip the rest so
    /// pre-existing designations recompute identically.
    /// </summary>
    public void InferTypesFromAbletonNativeParameter()
    {
        // Any non-zero Steps, including one from ToParameter, skips the range derivation below.
        if (Steps != 0)
        {
            // Re-apply the already-set Steps so the Steps setter's
            // CurrentSteps calculation still runs.
            Steps = Steps;
            InferControlBehaviorType();
            return;
        }

        Steps = ContinuousSteps;
        if (Parameter.Discrete)
        {
            // This reads DeviceValue's range, not the mapping's MinValue/MaxValue. If max is below
            // min, the ushort cast wraps.
            int minValue = (int)Math.Round(DeviceValue.MinValue);
            int maxValue = (int)Math.Round(DeviceValue.MaxValue);
            Steps = (ushort)(maxValue - minValue + 1);
        }

        InferControlBehaviorType();
    }

    public bool UpdateSteppedValue(ushort value)
    {
        bool changed = !(DeviceValue.SteppedValue == value);
        DeviceValue.SteppedValue = value;
        return changed;
    }

    public void CopyFrom(IParameterMapping parameterMapping)
    {
        Parameter = parameterMapping.Parameter;
        ParameterId = parameterMapping.ParameterId;
        DeviceIndex = parameterMapping.DeviceIndex;
        ControlType = parameterMapping.ControlType;
        ControlBehaviorType = parameterMapping.ControlBehaviorType;
        // Copied after ControlType so the setter recomputes CurrentSteps from the copied count.
        Steps = parameterMapping.Steps;
        MinValue = parameterMapping.MinValue;
        MaxValue = parameterMapping.MaxValue;
    }
}
