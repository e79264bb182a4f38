using System.Linq;
using IxleNor.Core.Data;
using IxleNor.Core.Garrotia;
using IxleNor.Core.Parameters;
using IxleNor.Core.Plugins;
using IxleNor.Core.Profiles;

namespace IxleNor.Runtime.Controllers;

/// <summary>
/// Imports a plugin's default catalogue profile once, stores it as a GarrotiaImport profile and
/// returns the stored copy on later calls.
/// </summary>
public class GarrotiaProfileImporter
{
    private IGarrotiaSource garrotiaSource;
    private IPluginRepository pluginRepository;
    private IProfileRepository profileRepository;

    public GarrotiaProfileImporter(IGarrotiaSource garrotiaSource, IPluginRepository pluginRepository, IProfileRepository profileRepository)
    {
        this.garrotiaSource = garrotiaSource;
        this.pluginRepository = pluginRepository;
        this.profileRepository = profileRepository;
    }

    /// <summary>
    /// Returns null when the plugin is unknown, the catalogue has no profile, or no mapping
    /// resolves to a known parameter.
    /// </summary>
    public async Task<Profile?> ImportAsync(string pluginIdentifier)
    {
        // 1. Resolve plugin by identifier — returns null if not found
        Plugin? plugin = await pluginRepository.FindByIdentifierAsync(pluginIdentifier);
        if (plugin is null)
        {
            return null;
        }

        // 2. Check for an existing Garrotia-imported profile — return it without touching garrotia.ai
        IReadOnlyList<Profile> existing = await profileRepository.GetProfilesForPlugin(plugin.Id);
        // Only the first GarrotiaImport profile is reused; a plugin never gets a second import
        // through this path.
        Profile? alreadyImported = existing.FirstOrDefault(p => p.ProfileType == ProfileType.Garrotia);
        if (alreadyImported is not null)
        {
            // Return the full profile (pages + mappings), not the bare ID reference
            return await profileRepository.GetByIdAsync(alreadyImported.Id, ProfileIncludes.All);
        }

        // 3. Fetch from garrotia.ai — null means no profile is available
        GarrotiaPluginProfile? source = await garrotiaSource.GetDefaultProfileAsync(pluginIdentifier);
        if (source is null)
        {
            return null;
        }

        // 4. Build lookup: plugin parameter name → parameter ID
        //    Exclude ambiguous names (same name on multiple parameters) to prevent wrong assignments
        System.Collections.Generic.List<System.Linq.IGrouping<string, Parameter>> nameGroups =
            (await pluginRepository.GetParametersAsync(plugin.Id))
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Names shared by two or more parameters are left out entirely, so e.g. two "Mix"
        // parameters mean no mapping named "Mix" is imported.
        Dictionary<string, Parameter> paramsByName = nameGroups
            .Where(g => g.Count() == 1)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // Log which garrotia.ai mappings were skipped because their name was ambiguous
        List<string> ambiguousNames = nameGroups.Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        foreach (string name in ambiguousNames)
        {
            Console.WriteLine($"[IMPORT] Skipping ambiguous parameter name '{name}' in {pluginIdentifier}");
        }

        // 5. Group Garrotia mappings by page and build ProfilePages
        //    Mappings whose parameter name cannot be resolved to exactly one IDX parameter are skipped.
        //    Pages with no resolved mappings are excluded entirely.
        List<ProfilePage> pages = source.Mappings
            .GroupBy(m => m.Page)
            .OrderBy(g => g.Key)
            .Select(g => BuildPage(g.Key, g.First().PageName, g.OrderBy(m => m.DeviceIndex), paramsByName))
            .Where(p => p.ParameterMappings.Count > 0)
            .ToList();

        // If no mappings resolved to known parameters, return null
        if (pages.Count == 0)
        {
            return null;
        }

        // 6. Create Profile entity
        Profile profile = new Profile
        {
            PluginId = plugin.Id,
            Name = source.ProfileName,
            ProfileType = ProfileType.Garrotia,
            IsDefault = false,
            ProfilePages = pages,
        };

        // 7. Persist
        await profileRepository.UpsertAsync(profile);

        // The returned object is the one passed to UpsertAsync, not a reloaded copy.
        return profile;
    }

    private static ProfilePage BuildPage(int pageIndex, string pageName, IEnumerable<GarrotiaParameterMapping> mappings,
                                          Dictionary<string, Parameter> paramsByName)
    {
        // Mappings keep their catalogue DeviceIndex, so a page can have gaps where unresolved
        // mappings were dropped.
        List<ParameterMapping> paramMappings = mappings
            .Where(m => paramsByName.ContainsKey(m.ParameterName))
            .Select(m => new ParameterMapping
            {
                ParameterId        = paramsByName[m.ParameterName].Id,
                DeviceIndex        = m.DeviceIndex,
                ControlType        = m.ControlType,
                ControlBehaviorType = m.ControlBehaviorType,
                // Clamp to the ushort range (1..65535)
                Steps              = (ushort)Math.Clamp(m.Steps, 1, 65535),
                MinValue           = m.MinValue,
                MaxValue           = m.MaxValue,
            })
            .ToList();

        // Page order and name come from the first mapping of the group; later mappings' PageName
        // values are ignored.
        return new ProfilePage
        {
            PageIndex             = pageIndex,
            PageName              = pageName,
            ParameterMappings     = paramMappings,
        };
    }
}
