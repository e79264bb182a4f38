using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using IxleNor.Core.Parameters;
using IxleNor.Core.Profiles;
using IxleNor.Core.Serialization;
using IxleNor.Core.Sync;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Core.Plugins;

/// <summary>
/// VendorPrefixedName is indexed and searched. It is only as current as the last
/// UpdateVendorPrefixedName call.
/// </summary>
[Index(nameof(Name), nameof(Format))]
[Index(nameof(Name), nameof(Vendor), nameof(Version), nameof(Format))]
[Index(nameof(VendorPrefixedName), nameof(Format))]
public class Plugin
{
    /// <summary>
    /// Stored in the same uint form as Profile's colour overrides.
    /// </summary>
    public const uint DefaultPrimaryColor = 0x561DDB;
    public const uint DefaultSecondaryColor = 0xD1B82C;

    [Key]
    public int Id { get; set; }
    [Required]
    [StringLength(255)]
    public string Name { get; set; }
    [Required]
    [StringLength(255)]
    public string Version { get; set; }
    [Required]
    [StringLength(255)]
    public string Vendor { get; set; }
    [Required]
    [StringLength(255)]
    public string Category { get; set; }
    public string? TallavikCategory { get; set; }
    public PluginType Type { get; set; }
    [Required]
    public PluginFormat Format { get; set; }
    [Required]
    [StringLength(255)]
    public string Identifier { get; set; } // vst3 uid, au unique class string
    [Required]
    [StringLength(1024)]
    public string Path { get; set; } // Where the plugin is located
    private PluginImage? Image { get; }
    public uint PrimaryColor { get; set; }
    public uint SecondaryColor { get; set; }
    public ICollection<Parameter> Parameters { get; set; }
    public ICollection<Profile> Profiles { get; set; }
    [Required]
    [Column(TypeName = "datetime2")]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public ICollection<ConfigurationFile> ConfigurationFiles { get; set; }

    [Required]
    [Column(TypeName = "datetime2")]
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The .component directory's bundle name, from the Channel Layout info.plist's
    /// CFBundleName - which is what the host names the plugin format dialect after,
    /// and so the key its .aupreset files are scanned under. Nullable because it is
    /// read after the plugin and only backfilled for plugins already in the library.
    /// </summary>
    [StringLength(255)]
    public string? BundleName { get; set; }

    /// <summary>
    /// Whether a library relaunch ran into this plugin instead of scanning it.
    /// True is what a mark is for, because the two ways of failing - this given up
    /// on, and this run never started on it - are the same false, and a plugin that
    /// cannot be told apart from one not yet tried gets tried on every relaunch,
    /// forever, from one failure a user sees once.
    /// </summary>
    [JsonConverter(typeof(BooleanNumberConverter))]
    public bool ScanningFailed { get; set; }

    /// <summary>
    /// What made this plugin fail, one line at the scanner's level of detail rather
    /// than a distilled label - the console holds the detail, and the child's text
    /// for this one form the process could not finish with anything else. Nullable,
    /// like BundleName, because it is only ever written alongside a failure.
    /// </summary>
    [StringLength(1024)]
    public string? ScanningErrorMessage { get; set; }

    [StringLength(512)]
    public string VendorPrefixedName { get; set; }

    /// <summary>
    /// Id of the PluginBackgroundImage this plugin draws its backdrop from.
    /// </summary>
    public uint BackgroundImageId { get; set; }

    public SyncStatus SyncStatus { get; set; }

    /// <summary>
    /// Zeroes the whole graph so it inserts as new rows owned by this plugin. Parameters and
    /// Profiles must not be null here.
    /// </summary>
    public void ResetIds()
    {
        Id = 0;

        if (Image is not null)
        {
            Image.Id = 0;
            Image.PluginId = 0;
            Image.Plugin = this;
        }

        // Reset parameter Ids
        foreach (Parameter parameter in Parameters)
        {
            parameter.Id = 0;
            parameter.PluginId = 0;
            parameter.Plugin = this;
        }

        // Reset profile Ids, profile mapping Ids, profile page Ids and profile page parameter mapping Ids
        foreach (Profile profile in Profiles)
        {
            profile.Id = 0;
            profile.PluginId = 0;
            profile.Plugin = this;
            // Cascades the reset to pages and mappings, and repoints them at the profile.
            profile.ResetIds();
        }
    }

    public void UpdateVendorPrefixedName()
    {
        // Not kept up to date automatically. Call this after changing Vendor or Name, or the
        // indexed name goes stale.
        VendorPrefixedName = $"{Vendor} {Name}";
    }
}
