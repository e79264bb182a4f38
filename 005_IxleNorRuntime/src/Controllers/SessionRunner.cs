/*
 * Runs an interactive console setup that ends in a live controller session. The user picks a MIDI
 * input port, whose name becomes the key for the stored controller device, then picks a plugin and
 * a profile source. Candidate sources are a cloud-ranked profile, a Garrotia profile (stored or
 * imported on demand) and an AI mapping (cached or newly generated). The chosen source is turned
 * into translated slots for the controller's grid, and a ControllerSession is started with them. A
 * newly generated AI profile is also converted to ranked form, stored locally and uploaded in the
 * background through PendingUpload.
 */
using System.Runtime.InteropServices;
using IxleNor.Core.Cloud;
using IxleNor.Core.Controllers;
using IxleNor.Core.Daw;
using IxleNor.Core.Data;
using IxleNor.Core.Plugins;
using IxleNor.MidiExplorer.Interop;
using IxleNor.Core.Profiles;
using IxleNor.Core.Parameters;
using IxleNor.Runtime.Cloud;
using IxleNor.Runtime.Mapping;

namespace IxleNor.Runtime.Controllers;

/// <summary>
/// The nullable constructor dependencies decide which profile options can be offered: ranked needs
/// rankedRepo, cloud fetch and upload need cloudProfileService, and new AI mappings need
/// mappingPipeline.
/// </summary>
public class SessionRunner(
    IControllerDeviceRepository deviceRepo,
    ControllerLayoutService layoutService,
    ProfileTranslationService translationService,
    IPluginRepository pluginRepo,
    IProfileRepository profileRepo,
    GarrotiaProfileImporter garrotiaImporter,
    IDawService daw,
    RankedSlotAssignmentService? rankedAssignment = null,
    IRankedProfileRepository? rankedRepo = null,
    ICloudProfileService? cloudProfileService = null,
    ProfileMappingPipeline? mappingPipeline = null)
{
    /// <summary>The last cloud upload this runner started; done when there was none.</summary>
    public Task PendingUpload { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Returns null after printing a reason on any invalid input or missing data; otherwise returns
    /// a started session.
    /// </summary>
    public async Task<ControllerSession?> RunAsync()
    {
        // This native input handle is used only to list port names, and every path frees it before
        // any awaited repository call.
        var rtHandle = RtMidiNative.rtmidi_in_create_default();
        var portCount = RtMidiNative.rtmidi_get_port_count(rtHandle);

        if (portCount == 0)
        {
            Console.WriteLine("No MIDI devices found.");
            RtMidiNative.rtmidi_in_free(rtHandle);
            return null;
        }

        Console.WriteLine("\nMIDI devices:");
        for (uint i = 0; i < portCount; i++)
            Console.WriteLine($"  [{i}] {GetPortName(rtHandle, i)}");

        Console.Write($"\nSelect device (0-{portCount - 1}): ");
        // Out-of-range and non-numeric input both end the run; uint parsing also rejects negative
        // numbers.
        if (!uint.TryParse(Console.ReadLine(), out var selectedIndex) || selectedIndex >= portCount)
        {
            Console.WriteLine("Invalid selection.");
            RtMidiNative.rtmidi_in_free(rtHandle);
            return null;
        }

        var portName = GetPortName(rtHandle, selectedIndex);
        // The device lookup key is the port name lowercased with spaces turned into hyphens, so
        // "My Pad 2" becomes "my-pad-2".
        var modelId = portName.ToLower().Replace(" ", "-");
        RtMidiNative.rtmidi_in_free(rtHandle);

        var device = await deviceRepo.GetByModelIdAsync(modelId);
        if (device is null)
        {
            Console.WriteLine($"Controller '{modelId}' not found. Run MidiExplorer first.");
            return null;
        }

        // Rows and columns are both required later: they build the layout, the AI mapping context
        // and the grid suffix that matches cached AI profiles.
        if (device.LayoutRows is null || device.LayoutColumns is null)
        {
            Console.WriteLine($"Controller '{device.Name}' has no grid layout. Re-run MidiExplorer to re-register it.");
            return null;
        }

        var plugins = await pluginRepo.GetAllAsync();
        if (!plugins.Any())
        {
            Console.WriteLine("No plugins in database. Run the scanner first.");
            return null;
        }

        Console.WriteLine("\nPlugins:");
        for (var i = 0; i < plugins.Count; i++)
            Console.WriteLine($"  [{i}] {plugins[i].VendorPrefixedName}");

        Console.Write($"\nSelect plugin (0-{plugins.Count - 1}): ");
        if (!int.TryParse(Console.ReadLine(), out var pluginIndex) || pluginIndex < 0 || pluginIndex >= plugins.Count)
        {
            Console.WriteLine("Invalid selection.");
            return null;
        }

        var selectedPlugin = plugins[pluginIndex];
        var layout         = await layoutService.GetOrCreateAsync(device.LayoutRows.Value, device.LayoutColumns.Value);
        var allParams      = await pluginRepo.GetParametersAsync(selectedPlugin.Id);

        // Evaluate available profile options
        var profiles = await profileRepo.GetProfilesForPlugin(selectedPlugin.Id);
        // Only an AI profile whose name ends in this suffix, such as "(4×4)" for a 4-row, 4-column
        // device, is treated as cached for this grid.
        var gridSuffix = $"({device.LayoutRows}×{device.LayoutColumns})";
        var aiProfile    = profiles.FirstOrDefault(p =>
            p.ProfileType == Core.Profiles.ProfileType.Ai && p.Name.EndsWith(gridSuffix));
        var garrotiaProfile = profiles.FirstOrDefault(p =>
            p.ProfileType == Core.Profiles.ProfileType.Garrotia);

        // The cloud's ranked profile is mirrored into the local repository first; when it can't be
        // had, the local mirror is used as it is.
        if (cloudProfileService is not null)
        {
            try
            {
                await cloudProfileService.FetchAsync(selectedPlugin.Identifier);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Console.WriteLine($"Cloud ranked profile unavailable, using the local copy: {ex.Message}");
            }
        }

        var rankedProfile = rankedRepo is null
            ? null
            : await rankedRepo.GetByPluginIdentifierAsync(selectedPlugin.Identifier);

        var hasGarrotiaOption = garrotiaProfile is not null || garrotiaImporter is not null;
        // The AI option exists when there is a cached profile to reuse or a pipeline to generate
        // one.
        var hasAiOption    = aiProfile is not null || mappingPipeline is not null;

        // Options are listed in a fixed order: ranked, Garrotia, AI, then regenerate. A cached or
        // fresh AI option has all three flags false, and regenerate is offered only when a cached
        // profile and a pipeline are both present.
        var options = new List<(string Label, bool IsRanked, bool IsGarrotia, bool IsRegenerate)>();
        if (rankedProfile is not null)
            options.Add(($"Cloud (ranked)  [{rankedProfile.Pairs.Count} pairs]", true, false, false));
        if (hasGarrotiaOption)
            options.Add(("Adapted from Garrotia", false, true, false));
        if (hasAiOption)
            options.Add(($"AI-mapped {gridSuffix}{(aiProfile is not null ? " [cached]" : "")}", false, false, false));
        if (aiProfile is not null && mappingPipeline is not null)
            options.Add(($"AI-mapped {gridSuffix} [regenerate]", false, false, true));

        if (options.Count == 0)
        {
            Console.WriteLine($"No profile available for '{selectedPlugin.VendorPrefixedName}'.");
            return null;
        }

        int optionIndex;
        // A single available option is chosen without prompting.
        if (options.Count == 1)
        {
            optionIndex = 0;
        }
        else
        {
            Console.WriteLine("\nProfile type:");
            for (var i = 0; i < options.Count; i++)
                Console.WriteLine($"  [{i}] {options[i].Label}");
            Console.Write($"\nSelect profile type (0-{options.Count - 1}): ");
            if (!int.TryParse(Console.ReadLine(), out optionIndex) || optionIndex < 0 || optionIndex >= options.Count)
            {
                Console.WriteLine("Invalid selection.");
                return null;
            }
        }

        IReadOnlyList<TranslatedProfileSlot> slots;
        string profileLabel;

        if (options[optionIndex].IsRanked)
        {
            if (rankedAssignment is null || rankedProfile is null)
            {
                Console.WriteLine("Ranked profile option is unavailable: missing ranked assignment or ranked profile data.");
                return null;
            }

            // The ranked path assigns ranked pairs directly onto the layout and skips the
            // translation service used by the other sources.
            slots        = rankedAssignment.Assign(rankedProfile, layout, allParams);
            profileLabel = $"Cloud ranked  ({slots.Count} params)";
        }
        else
        {
            Core.Profiles.Profile selectedProfile;

            if (options[optionIndex].IsGarrotia)
            {
                // The Garrotia option exists when either a stored Garrotia profile or the importer is
                // present; null here means no stored profile, so import on demand.
                selectedProfile = garrotiaProfile!;
                if (selectedProfile is null)
                {
                    Console.WriteLine("Importing Garrotia profile...");
                    selectedProfile = (await garrotiaImporter.ImportAsync(selectedPlugin.Identifier))!;
                }

                if (selectedProfile is null)
                {
                    Console.WriteLine($"Garrotia import failed for '{selectedPlugin.VendorPrefixedName}'.");
                    return null;
                }
            }
            else
            {
                // Regenerating deletes the cached AI profile and clears the local reference, so
                // the code below takes the generation branch.
                if (options[optionIndex].IsRegenerate && aiProfile is not null)
                {
                    await profileRepo.RemoveAsync(aiProfile.Id);
                    aiProfile = null;
                }

                selectedProfile = aiProfile!;
                if (selectedProfile is null)
                {
                    Console.WriteLine($"Generating AI mapping for {selectedPlugin.VendorPrefixedName} {gridSuffix}...");
                    var mappingCtx = new ProfileMappingContext
                    {
                        Plugin        = selectedPlugin,
                        AllParameters = allParams,
                        Rows          = device.LayoutRows.Value,
                        Cols          = device.LayoutColumns.Value,
                        ControllerName = device.Name
                    };

                    // The pipeline is non-null here: this branch is reached with no cached AI
                    // profile, and the AI option then exists only because mappingPipeline was
                    // supplied.
                    var mappingResult = await mappingPipeline!.RunAsync(mappingCtx, CancellationToken.None);
                    if (mappingResult.FailureReason is not null)
                    {
                        Console.WriteLine($"AI mapping failed: {mappingResult.FailureReason}");
                        return null;
                    }

                    selectedProfile = mappingResult.Result!;
                    Console.WriteLine($"Saved: {selectedProfile.Name}");

                    if (rankedRepo is not null && cloudProfileService is not null)
                    {
                        // The generated profile is converted to ranked form keyed by the plugin
                        // Identifier. It is stored locally before the upload starts, so the local
                        // mirror holds it even if the upload fails.
                        var convertedRanked = GarrotiaToRankedConverter.Convert(
                            selectedPlugin.Identifier,
                            selectedProfile,
                            allParams);

                        await rankedRepo.UpsertAsync(convertedRanked);
                        // The cloud upload is not awaited, so the session starts without waiting
                        // on the network; UpsertAsync reports its own failures.
                        PendingUpload = cloudProfileService.UpsertAsync(convertedRanked);
                    }
                }
            }

            // A profile whose pages came back empty or unloaded is reloaded with its parameter
            // mappings for translation; if the reload finds nothing, the profile in hand is kept.
            if (selectedProfile.ProfilePages is null || selectedProfile.ProfilePages.Count is 0)
                selectedProfile = await profileRepo.GetByIdAsync(selectedProfile.Id,
                    Core.Profiles.ProfileIncludes.ParameterMappings) ?? selectedProfile;

            // Translation is cached per profile and layout by the service; the slot count it
            // returns also feeds the summary label.
            var translated = await translationService.GetOrCreateAsync(selectedProfile, layout);
            slots = translated.Slots.ToList();
            profileLabel = $"{selectedProfile.Name}  ({translated.Slots.Count} params, {SourceGridDescription(selectedProfile)} → {device.LayoutRows}×{device.LayoutColumns})";
        }

        var session = new ControllerSession(daw);
        // selectedIndex is the port's position in the list printed earlier; the enumeration handle
        // was already freed, so the session gets only the index.
        await session.StartAsync(selectedIndex, device, slots, allParams);

        Console.WriteLine($"\n▶ Session started");
        Console.WriteLine($"  Controller : {device.Name}  ({device.LayoutRows}×{device.LayoutColumns})");
        Console.WriteLine($"  Plugin     : {selectedPlugin.VendorPrefixedName}");
        Console.WriteLine($"  Profile    : {profileLabel}");
        Console.WriteLine($"  DAW        : {daw.DawType}");
        Console.WriteLine();

        return session;
    }

    /// <summary>
    /// Yields every factorization of knobCount with rows no larger than columns, in ascending row
    /// order. For 16 it yields (1,16), (2,8), (4,4); for 8 it yields (1,8), (2,4), because the loop
    /// runs to floor(sqrt 8) = 2.
    /// </summary>
    private static IEnumerable<(int rows, int cols)> GridOptions(int knobCount)
    {
        for (var rows = 1; rows <= (int)Math.Sqrt(knobCount); rows++)
        {
            if (knobCount % rows == 0)
                yield return (rows, knobCount / rows);
        }
    }

    private static string SourceGridDescription(Core.Profiles.Profile profile)
    {
        // Returns "unknown" when there are no pages or no page has any mappings, which also keeps
        // the Max calls below from running on empty input.
        if (profile.ProfilePages?.Any(p => p.ParameterMappings.Count > 0) != true)
            return "unknown";

        // Highest DeviceIndex across all pages plus one, taken as the knob count of the source
        // grid; pages with no mappings are skipped, and at least one page has some, so Max never
        // runs on an empty set.
        var deviceIndexUsed   = profile.ProfilePages.Where(p => p.ParameterMappings.Count > 0)
                                                    .Max(p => p.ParameterMappings.Max(m => m.DeviceIndex)) + 1;
        var pageCount = profile.ProfilePages.Count;

        // The last factorization is the most square one: a highest DeviceIndex of 15 gives 16
        // knobs and "4×4", while 7 knobs give only "1×7". The (1, n) default applies only when the
        // sequence is empty, which happens when the count is below 1.
        var (rows, cols) = GridOptions(deviceIndexUsed).LastOrDefault((1, deviceIndexUsed));
        // The page count is shown only for multi-page profiles, as in "4×4 (3 pages)".
        return pageCount > 1
            ? $"{rows}×{cols} ({pageCount} pages)"
            : $"{rows}×{cols}";
    }

    private static string GetPortName(nint handle, uint index) =>
        RtMidiNative.GetPortName(handle, index);
}
