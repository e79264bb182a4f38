/*
 * Persistent record of one plugin parameter, with its entity key and length limits set by data
 * annotations. LiveParameterInference.ToParameter builds it from a DAW's reported list, and
 * ParameterMapping reads its Name, Steps and Discrete.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using IxleNor.Core.Plugins;
using IxleNor.Core.Serialization;

namespace IxleNor.Core.Parameters;

public class Parameter
{
    [Key]
    public int Id { get; set; }
    public int Index { get; set; }

    [Required]
    [StringLength(64)]
    public string UniqueId { get; set; }
    public int PluginId { get; set; }

    /// <summary>
    /// Kept out of JSON; PluginId alone carries the link to the plugin.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("PluginId")]
    public Plugin Plugin { get; set; }

    [Required]
    [StringLength(255)]
    public string Name { get; set; }

    [MaxLength(255)]
    public string AlternateName { get; set; } = "";

    /// <summary>
    /// Declared discrete-step count for a stepped parameter (0 = no declared
    /// count): a saved profile carries the declaration and the mapping
    /// inherits it.
    /// </summary>
    public int Steps { get; set; }
    /// <summary>
    /// When a mapping's Steps is 0, a discrete parameter takes its count from the rounded value
    /// range.
    /// </summary>
    public bool Discrete { get; set; }

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool Boolean { get; set; }

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool MetaParameter { get; set; }

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool Automatable { get; set; }
    public string Orientation { get; set; }
    public string Unit { get; set; }
    public string DefaultValue { get; set; }
    public List<string> ValueStrings { get; set; }

    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool Bypass { get; set; }
}
