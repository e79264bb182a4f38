using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace IxleNor.Core.Plugins;

/// <summary>
/// A file IxleNor produced for a plugin - currently the Ableton configuration
/// an AI scan asks the user to commit to the host with, so the plugin offers
/// every parameter instead of only the eight the host always shows. Kept as
/// rows rather than in a directory for the same reason the rest of IxleNor says
/// rows: the table is the single authority for what IxleNor has written, where
/// it is, and what it wrote it over. The on-disk file is only ever a copy of
/// the tracked content - Content is what IxleNor set out to write.
/// </summary>
public class ConfigurationFile
{
    [Key]
    public int Id { get; set; }

    /// <summary>Which plugin the configuration belongs to - its parameters, not the file's.</summary>
    public int? PluginId { get; set; }

    /// <summary>
    /// Left out of JSON so serialising does not walk back into the plugin.
    /// </summary>
    [JsonIgnore]
    [ForeignKey(nameof(PluginId))]
    public Plugin? Plugin { get; set; }

    public ConfigurationFileType Type { get; set; }

    /// <summary>
    /// DataAnnotations validation rejects the empty default, while EF itself only makes the column
    /// non-null.
    /// </summary>
    [Required]
    [StringLength(255)]
    public string Version { get; set; } = string.Empty;

    public ConfigurationFileStatus Status { get; set; }

    [StringLength(1024)]
    public string? ErrorMessage { get; set; }

    [Required]
    [StringLength(1024)]
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// MaxLength with no length maps to an unbounded column.
    /// </summary>
    [MaxLength]
    public string? Content { get; set; }

    /// <summary>
    /// Has no length limit, unlike Path.
    /// </summary>
    public string? BackupPath { get; set; }

    /// <summary>
    /// How many of the plugin's parameters the configuration could not carry,
    /// in the order the plugin lists them - a produced configuration's first 128.
    /// Decided once, where the file is built, and carried here because this row
    /// is the only record of that building there is - it is not kept as an
    /// AbletonPluginConfiguration.
    ///
    /// A model rather than a getter over Content, because counting a
    /// serialisation back should not be how the UI learns what IxleNor knew
    /// when it wrote the file.
    /// </summary>
    public int DroppedForSpace { get; set; }

    /// <summary>
    /// Whether the user has been told about a save that did not happen and what
    /// it says - the notice's only memory of being answered.
    ///
    /// Kept on the row rather than recorded apart from it on purpose: the row is
    /// replaced by whatever reason came next, so this can only ever be true
    /// while the reason the user was shown is still the one the row carries.
    /// True once the user has been shown the notice for this exact build - an
    /// ignored one shows exactly once, and a remembered answer is one the user
    /// interface reads rather than one the tests have to wait for an icon to
    /// appear to infer.
    ///
    /// A rebuild writes a fresh row without it, so a reason that has changed
    /// since the user last saw one is shown again rather than passed over.
    /// </summary>
    public bool UserNotified { get; set; }

    [Column(TypeName = "datetime2")]
    public DateTime LastAttemptedAt { get; set; }

    /// <summary>
    /// Nullable, unlike LastAttemptedAt, so an attempt can be recorded without an update.
    /// </summary>
    [Column(TypeName = "datetime2")]
    public DateTime? UpdatedAt { get; set; }
}
