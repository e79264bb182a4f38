using System;
using System.Collections.Generic;
using System.Linq;

using CoreParameter = IxleNor.Core.Parameters.Parameter;

using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;

namespace IxleNor.Core.NodeImport;

/// <summary>The outcome of converting one NODE profile.</summary>
/// <remarks>
/// <see cref="Unresolved"/> lists the mappings that could not be brought across; a profile with no mapping that
/// could be brought across yields no conversion at all.
/// </remarks>
public sealed record NodeProfileConversion(
    Profile Profile,
    bool ClaimsDefault,
    IReadOnlyList<NodeParameterMapping> Unresolved);

/// <summary>Converts a NODE user profile into a IxleNor <see cref="Profile"/>.</summary>
public static class NodeProfileConverter
{
    public const string ImportedSuffix = "from NODE";

    private sealed class ParameterResolver
    {
        public ParameterResolver(IReadOnlyList<CoreParameter> parameters)
        {
            var byRef = new ParamRefIndex(parameters);
            foreach (var parameter in parameters)
            {
                // Parameters without a unique id can only be matched by name and occurrence.
                if (!string.IsNullOrEmpty(parameter.UniqueId))
                    _idByUniqueId.TryAdd(parameter.UniqueId, parameter.Id);

                // The reference is looked up by Id from an index built over the same parameters,
                // so name occurrences follow Index order, not list order.
                if (byRef.ById(parameter.Id) is { } reference)
                    _idByRef.TryAdd(reference, parameter.Id);
            }
        }

        /// <summary>
        /// Matches a reference to the parameter it names, or <see langword="null"/> when it names none.
        /// </summary>
        /// <remarks>
        /// The mapping's unique id is tried first; only a <b>match</b> counts as resolved. A unique id with no
        /// parameter behind it falls through to matching by name and occurrence.
        /// </remarks>
        public int? Resolve(NodeParameterMapping mapping)
        {
            // A unique id match wins over name and occurrence, so a renamed or reordered parameter
            // still resolves.
            if (!string.IsNullOrEmpty(mapping.ParameterUniqueId) &&
                _idByUniqueId.TryGetValue(mapping.ParameterUniqueId, out var byDescriptor))
                return byDescriptor;

            return _idByRef.TryGetValue(mapping.Parameter, out var id) ? id : null;
        }

        private readonly Dictionary<string, int> _idByUniqueId = new(StringComparer.Ordinal);
        private readonly Dictionary<ParamRef, int> _idByRef = new();
    }

    public static NodeProfileConversion Convert(
        NodeUserProfile node,
        int pluginId,
        IReadOnlyList<CoreParameter> parameters,
        IReadOnlyList<Profile> storedProfiles)
    {
        var resolver = new ParameterResolver(parameters);
        var unresolved = new List<NodeParameterMapping>();
        var pages = new List<ProfilePage>();
        // Pages are renumbered 0, 1, 2… in their stored Index order, closing any gaps in the
        // source numbering.
        foreach (var (nodePage, pageIndex) in node.Pages.OrderBy(p => p.Index).Select((p, i) => (p, i)))
        {
            var page = new ProfilePage { PageName = nodePage.Name, PageIndex = pageIndex };
            foreach (var mapping in nodePage.Mappings.OrderBy(m => m.DeviceIndex))
            {
                if (resolver.Resolve(mapping) is not { } parameterId)
                {
                    // Unmatched mappings are dropped from the page but reported, so the caller can
                    // show what was lost.
                    unresolved.Add(mapping);
                    continue;
                }
                page.ParameterMappings.Add(new global::IxleNor.Core.Parameters.ParameterMapping
                {
                    ParameterId = parameterId,
                    DeviceIndex = mapping.DeviceIndex,
                    ControlType = mapping.ControlType,
                    ControlBehaviorType = mapping.ControlBehaviorType
                });
            }
            // A page is kept even when none of its mappings resolved, as long as some other page
            // has one.
            pages.Add(page);
        }

        // A profile without a single mapping that could be brought across is not imported.
        if (pages.All(p => p.ParameterMappings.Count == 0))
            return null;

        // The imported profile only becomes default when the source marked it so and the user has
        // not already chosen a default.
        var claimsDefault = node.IsDefault && !ProfileDefaults.UserHasPickedDefault(storedProfiles);
        var profile = new Profile
        {
            PluginId = pluginId,
            Name = AvailableName(node.Name, storedProfiles),
            ProfileType = ProfileType.User,
            IsUserProfile = true,
            IsDefault = claimsDefault,
            OwnerId = Guid.Empty,
            PrimaryColorOverride = node.PrimaryColorOverride,
            SecondaryColorOverride = node.SecondaryColorOverride,
            CreatedAt = node.CreatedAt,
            UpdatedAt = node.UpdatedAt,
            ProfilePages = pages
        };

        return new NodeProfileConversion(profile, claimsDefault, unresolved);
    }

    /// <summary>
    /// <paramref name="name"/> if it is free, otherwise the same name with the import suffix appended, then a
    /// numbered form of it — repeating until free.
    /// </summary>
    public static string AvailableName(string name, IReadOnlyList<Profile> storedProfiles)
    {
        // Names compare ordinally, so "Drums" and "drums" are different names here.
        var taken = storedProfiles.Select(p => p.Name).ToHashSet(StringComparer.Ordinal);
        bool IsFree(string candidate) =>
            !taken.Contains(candidate) && !ProfileNames.IsReserved(candidate);

        if (IsFree(name)) return name;

        // First clash tries "Name (from NODE)", then "Name (from NODE 2)", "(from NODE 3)" and so
        // on; reserved names are skipped too.
        var candidateName = $"{name} ({ImportedSuffix})";
        var n = 2;
        while (!IsFree(candidateName))
        {
            candidateName = $"{name} ({ImportedSuffix} {n})";
            n++;
        }
        return candidateName;
    }
}
