/*
 * Builds and reads an Ableton plugin-configuration document that lists which plugin parameters the
 * host exposes and where each one sits on a grid. Create keeps only automatable, non-bypass
 * parameters, puts same-named ones in Index order, and skips any whose unique id is non-numeric or
 * repeated. It then lays out up to 128 parameters in columns of five and returns the configuration
 * together with how many were dropped for lack of room. The instance readers look only at the
 * first group, which is the one group Create writes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using IxleNor.Core.Parameters;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Core.Plugins;

public class AbletonPluginConfiguration
{
    /// <summary>
    /// Create fills at most this many slots, FillToCapacity grows a list up to it, and
    /// NeedsConfiguration compares the exposable count against it.
    /// </summary>
    public const int MaxParameters = 128;
    /// <summary>
    /// Rows per column, so a slot position p lands at column p / 5, row p % 5: position 7 gives
    /// XSlot 1, YSlot 2.
    /// </summary>
    private const int SlotsPerColumn = 5;

    [JsonPropertyName("id")]
    public string Id { get; set; } = "application/vnd.ableton.plugin-configuration";

    [JsonPropertyName("version")]
    public string Version { get; set; } = "1.0";

    [JsonPropertyName("device-id")]
    public string DeviceId { get; set; } = "";

    [JsonPropertyName("Tallavik-version")]
    public string? AppVersion { get; set; }

    [JsonPropertyName("NODE-version")]
    public string? NodeVersion { get; set; }

    [JsonPropertyName("TallavikOS-version")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LegacyAppVersion { get; set; }

    [JsonPropertyName("Plugin-version")]
    public string? PluginVersion { get; set; }

    [JsonPropertyName("mpe-enabled")]
    public bool MpeEnabled { get; set; } = false;

    [JsonPropertyName("mpe-settings")]
    public AbletonMpeSettings MpeSettings { get; set; } = new AbletonMpeSettings();

    [JsonPropertyName("groups")]
    public List<AbletonParameterGroup> Groups { get; set; } = new List<AbletonParameterGroup>();

    /// <summary>
    /// True when any of the three app-version fields is non-empty; LegacyAppVersion is written out
    /// only when it is not null.
    /// </summary>
    [JsonIgnore]
    public bool IsAppWritten =>
        !string.IsNullOrEmpty(AppVersion) || !string.IsNullOrEmpty(NodeVersion) || !string.IsNullOrEmpty(LegacyAppVersion);

    /// <summary>
    /// Exactly 128 exposable parameters returns false, so a configuration is needed only from 129
    /// upward.
    /// </summary>
    public static bool NeedsConfiguration(IEnumerable<Parameter> parameters)
    {
        return parameters.Count(Exposable) > MaxParameters;
    }

    public static AppcBuildResult Create(Plugin plugin, IEnumerable<Parameter> parameters, string appVersion)
    {
        List<Parameter> exposed = parameters.Where(Exposable).ToList();
        // Runs before slots are assigned, so same-named parameters receive their grid positions in
        // Index order.
        OrderRepeatedNamesByIndex(exposed);

        List<AbletonConfigurationParameter> slots = new();
        HashSet<int> seenIds = new();
        int droppedForSpace = 0;

        foreach (Parameter parameter in exposed)
        {
            // Non-numeric ids and repeats are skipped without counting as dropped, and the first
            // parameter seen with an id keeps it.
            if (!int.TryParse(parameter.UniqueId, out int uniqueId) || !seenIds.Add(uniqueId))
            {
                continue;
            }

            // The id check comes first, so only valid, unseen parameters add to the dropped count
            // once all slots are full.
            if (slots.Count == MaxParameters)
            {
                droppedForSpace++;
                continue;
            }

            // The slot is computed from the count before adding: the sixth parameter sees count 5
            // and gets XSlot 1, YSlot 0.
            slots.Add(new AbletonConfigurationParameter
            {
                Name = parameter.Name,
                Id = uniqueId,
                XSlot = slots.Count / SlotsPerColumn,
                YSlot = slots.Count % SlotsPerColumn
            });
        }

        AbletonPluginConfiguration configuration = new AbletonPluginConfiguration
        {
            DeviceId = DeviceIdFor(plugin),
            AppVersion = appVersion,
            PluginVersion = plugin.Version,
            Groups = [new AbletonParameterGroup { Parameters = slots }]
        };

        return new AppcBuildResult(configuration, droppedForSpace);
    }

    /// <summary>
    /// Keeps the listed parameters in their order, then appends exposable ones from all, in Index
    /// order, whose Id is not already listed, stopping at 128. A listed input over 128 is returned
    /// whole.
    /// </summary>
    public static List<Parameter> FillToCapacity(IReadOnlyList<Parameter> listed, IEnumerable<Parameter> all)
    {
        List<Parameter> filled = new List<Parameter>(listed);
        if (filled.Count >= MaxParameters)
        {
            return filled;
        }

        HashSet<int> seenIds = listed.Select(p => p.Id).ToHashSet();
        foreach (Parameter parameter in all.Where(Exposable).OrderBy(p => p.Index))
        {
            if (filled.Count == MaxParameters)
            {
                break;
            }

            if (seenIds.Add(parameter.Id))
            {
                filled.Add(parameter);
            }
        }

        return filled;
    }

    /// <summary>
    /// Permutes only within the positions each repeated name already holds: "Gain" at positions 1
    /// and 4 with Index 9 and 3 puts the Index-3 one at position 1. Names compare ordinally.
    /// </summary>
    private static void OrderRepeatedNamesByIndex(List<Parameter> parameters)
    {
        Dictionary<string, List<int>> positionsByName = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        for (int i = 0; i < parameters.Count; i++)
        {
            if (!positionsByName.TryGetValue(parameters[i].Name, out List<int>? positions))
            {
                positions = new List<int>();
                positionsByName[parameters[i].Name] = positions;
            }
            positions.Add(i);
        }

        foreach (List<int> positions in positionsByName.Values)
        {
            if (positions.Count < 2)
            {
                continue;
            }

            List<Parameter> byIndex = positions.Select(position => parameters[position]).OrderBy(p => p.Index).ToList();
            for (int i = 0; i < positions.Count; i++)
            {
                parameters[positions[i]] = byIndex[i];
            }
        }
    }

    private static bool Exposable(Parameter parameter)
    {
        return parameter.Automatable && !parameter.Bypass;
    }

    /// <summary>
    /// Returns an empty list when there is no group.
    /// </summary>
    public IReadOnlyList<int> ParameterIds()
    {
        if (Groups.Count <= 0)
        {
            return new List<int>();
        }
        return Groups[0].Parameters.Select(p => p.Id).ToList();
    }

    public IReadOnlyList<string> ParameterNames()
    {
        if (Groups.Count <= 0)
        {
            return new List<string>();
        }
        return Groups[0].Parameters.Select(p => p.Name).ToList();
    }

    /// <summary>
    /// Maps each configured id to its one-based position in the first group; a repeated id keeps
    /// its first position.
    /// </summary>
    public Dictionary<int, int> LiveIndexByUniqueId()
    {
        List<AbletonConfigurationParameter> configured = Groups.Count > 0 ? Groups[0].Parameters : new List<AbletonConfigurationParameter>();
        Dictionary<int, int> liveIndexById = new Dictionary<int, int>(configured.Count);
        for (int i = 0; i < configured.Count; i++)
        {
            liveIndexById.TryAdd(configured[i].Id, i + 1);
        }
        return liveIndexById;
    }

    /// <summary>
    /// Any format other than Au yields vst3 and any type other than Instrument yields audiofx, so
    /// an Au instrument gives "device:au:instr:" followed by its Identifier.
    /// </summary>
    public static string DeviceIdFor(Plugin plugin)
    {
        string format = plugin.Format == PluginFormat.Au ? "au" : "vst3";
        string kind = plugin.Type == PluginType.Instrument ? "instr" : "audiofx";
        return $"device:{format}:{kind}:{plugin.Identifier}";
    }

    public static bool SupportsConfiguration(PluginFormat format)
    {
        return format is PluginFormat.Vst3 or PluginFormat.Au;
    }
}

/// <summary>
/// Serialised under mpe-settings; a new configuration carries zone type 0 and note channels 1
/// through 15.
/// </summary>
public class AbletonMpeSettings
{
    [JsonPropertyName("zone-type")]
    public int ZoneType { get; set; } = 0;

    [JsonPropertyName("first-note-channel")]
    public int FirstNoteChannel { get; set; } = 1;

    [JsonPropertyName("last-note-channel")]
    public int LastNoteChannel { get; set; } = 15;
}

public class AbletonParameterGroup
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = "Default";

    [JsonPropertyName("parameters")]
    public List<AbletonConfigurationParameter> Parameters { get; set; } = new List<AbletonConfigurationParameter>();
}

/// <summary>
/// Id holds the parsed UniqueId of the parameter, XSlot its column and YSlot its row.
/// </summary>
public class AbletonConfigurationParameter
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("x-slot")]
    public int XSlot { get; set; }

    [JsonPropertyName("y-slot")]
    public int YSlot { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
}
