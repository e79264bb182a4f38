using System;
using System.Collections.Generic;
using IxleNor.Core.Controls;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;

namespace IxleNor.Core.NodeImport;

/// <summary>
/// A User Profile as handed to the host by its NodeAPI SDK build (<c>GetUserProfiles</c>).
/// </summary>
/// <param name="IsDefault">True when this profile is marked as the device's default profile.</param>
/// <param name="PluginFormat">How <paramref name="PluginIdentifier"/> decodes.</param>
public sealed record NodeUserProfile(
    int NodeProfileId,
    string Name,
    bool IsDefault,
    uint PrimaryColorOverride,
    uint SecondaryColorOverride,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string PluginIdentifier,
    PluginFormat PluginFormat,
    IReadOnlyList<NodeProfilePage> Pages);

/// <summary>A Plugin Page within a Node User Profile.</summary>
public sealed record NodeProfilePage(string Name, int Index, IReadOnlyList<NodeParameterMapping> Mappings);

/// <summary>
/// A hardware slot mapped to a parameter. <see cref="ParameterUniqueId"/> identifies the mapped parameter.
/// </summary>
public sealed record NodeParameterMapping(
    int DeviceIndex,
    ControlType ControlType,
    ControlBehaviorType ControlBehaviorType,
    string ParameterUniqueId,
    ParamRef Parameter);
