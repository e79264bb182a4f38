/*
 * Converts persisted parameter mappings into the board's runtime forms: a page with 12 knob and 12
 * button slots, a knob page with per-knob hardware configs, and a 12-entry config array. Each
 * mapping's ParamRef is looked up by its attached Parameter's Index, or by ParameterId when no
 * Parameter is attached. Mappings that don't resolve are skipped. Configs come from the resolved
 * Parameter and fall back to continuous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleNor.Core.Controls;
using IxleNor.Core.Garrotia;
using IxleNor.Core.Parameters;

namespace IxleNor.Core.Profiles;

/// <summary>
/// Projects a <see cref="ProfilePage"/> (the persisted page model) onto the board's runtime page types,
/// resolving the plugin's <see cref="ParamRef"/>s and building the per-knob hardware config.
/// </summary>
public static class GarrotiaPageProjection
{
    /// <summary>
    /// Every type except Button, bypass included, takes the knob path. A later mapping for the same
    /// slot overwrites an earlier one, and out-of-range indexes are dropped.
    /// </summary>
    public static GarrotiaPage ToGarrotiaPage(string name, IEnumerable<ParameterMapping> mappings, ParamRefIndex paramRefs)
    {
        var knobs = new ParamRef?[12];
        var buttons = new GarrotiaButtonBinding?[12];

        foreach (var mapping in mappings)
        {
            ParamRef? paramRef = ResolveRef(mapping, paramRefs);
            if (paramRef is not { } pr) continue;

            if (mapping.ControlType == ControlType.Button)
            {
                // Button slots occupy DeviceIndex 12–23.
                int buttonIndex = (int) mapping.DeviceIndex - 12;

                // The uint cast rejects negatives and values of 12 or more in one compare; a
                // button at DeviceIndex 5 gives -7, which wraps to a huge value and is dropped.
                if ((uint) buttonIndex < (uint) buttons.Length)
                    buttons[buttonIndex] = new(pr, ButtonBehavior(mapping.ControlBehaviorType));
                continue;
            }

            // Knob slots occupy DeviceIndex 0–11.
            if ((uint) mapping.DeviceIndex < (uint) knobs.Length)
                knobs[mapping.DeviceIndex] = pr;
        }

        return new GarrotiaPage(name, knobs, buttons);
    }

    public static KnobPage ToKnobPage(string name, IEnumerable<ParameterMapping> mappings, ParamRefIndex paramRefs,
                                      IReadOnlyDictionary<int, Parameter> paramById)
    {
        // Button mappings and negative indexes are excluded.
        var knobMappings = mappings.Where(pm => pm.ControlType != ControlType.Button && pm.DeviceIndex >= 0).ToList();
        // The array is sized to the highest DeviceIndex plus one, not to 12. Indexes 0 and 3 give
        // length 4 with nulls at 1 and 2; no input gives length 0.
        var knobs = new ProfileKnob?[knobMappings.Count == 0 ? 0 : knobMappings.Max(pm => pm.DeviceIndex) + 1];

        foreach (var mapping in knobMappings)
        {
            ParamRef? paramRef = ResolveRef(mapping, paramRefs);
            if (paramRef is not { } pr) continue;

            Parameter? param = ResolveParameter(mapping, paramById);
            var config = param is not null
                ? Devices.GarrotiaKnobConfig.FromParameter(param, mapping.ControlType)
                : Devices.GarrotiaKnobConfig.Continuous;

            knobs[mapping.DeviceIndex] = new ProfileKnob(pr, config);
        }

        return new KnobPage(name, knobs);
    }

    /// <summary>Converts a runtime page to a knob page, taking each knob's config by slot (continuous when missing).</summary>
    public static KnobPage ToKnobPage(GarrotiaPage page, IReadOnlyList<Devices.GarrotiaKnobConfig> configs)
        => new KnobPage(
            page.Name,
            page.Params.Select((param, index) => param is { } pr
                ? new ProfileKnob(pr, index < configs.Count ? configs[index] : Devices.GarrotiaKnobConfig.Continuous)
                : (ProfileKnob?) null).ToArray());

    /// <summary>Default knob configs (all continuous) overlaid with each mapped parameter's config.</summary>
    public static Devices.GarrotiaKnobConfig[] ToKnobConfigs(IEnumerable<ParameterMapping> mappings,
                                                          IReadOnlyDictionary<int, Parameter> paramById)
    {
        var configs = DefaultKnobConfigs();

        foreach (var mapping in mappings)
        {
            if (mapping.ControlType == ControlType.Button) continue;
            // Indexes outside 0–11 have no config slot and are ignored.
            if ((uint) mapping.DeviceIndex >= (uint) configs.Length) continue;

            Parameter? param = ResolveParameter(mapping, paramById);
            if (param is not null)
                configs[mapping.DeviceIndex] = Devices.GarrotiaKnobConfig.FromParameter(param, mapping.ControlType);
        }

        return configs;
    }

    public static Devices.GarrotiaKnobConfig[] DefaultKnobConfigs()
    {
        var configs = new Devices.GarrotiaKnobConfig[12];
        // A new array on each call, so callers can overwrite entries without affecting other
        // results.
        Array.Fill(configs, Devices.GarrotiaKnobConfig.Continuous);
        return configs;
    }

    /// <summary>
    /// Buttons keep the press behaviors they support; any other behavior falls back to Toggle.
    /// </summary>
    private static ControlBehaviorType ButtonBehavior(ControlBehaviorType persisted)
        => persisted is ControlBehaviorType.Momentary or ControlBehaviorType.Toggle
            ? persisted
            : ControlBehaviorType.Toggle;

    /// <summary>
    /// An attached Parameter is resolved by its Index; otherwise the persisted ParameterId is used.
    /// </summary>
    private static ParamRef? ResolveRef(ParameterMapping mapping, ParamRefIndex paramRefs)
        => mapping.Parameter is { } parameter
            ? paramRefs.ByIndex(parameter.Index)
            : paramRefs.ById(mapping.ParameterId);

    /// <summary>
    /// The attached Parameter wins over the dictionary lookup; the result is null when neither
    /// supplies one.
    /// </summary>
    private static Parameter? ResolveParameter(ParameterMapping mapping, IReadOnlyDictionary<int, Parameter> paramById)
        => mapping.Parameter ?? paramById.GetValueOrDefault(mapping.ParameterId);
}
