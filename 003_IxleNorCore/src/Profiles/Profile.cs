using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IxleNor.Core.Plugins;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;

namespace IxleNor.Core.Profiles;

/// <summary>
/// Index on PluginId then IsDefault serves the lookup of a plugin's default profile without
/// scanning every profile of that plugin.
/// </summary>
[Index(nameof(PluginId), nameof(IsDefault))]
public class Profile
{
    [Key]
    public int Id { get; set; }
    public int PluginId { get; set; }
    [JsonIgnore]
    [ForeignKey(nameof(PluginId))]
    public Plugin? Plugin { get; set; }
    public string Name { get; set; }
    public uint PrimaryColorOverride { get; set; }
    public uint SecondaryColorOverride { get; set; }
    public ICollection<ProfilePage> ProfilePages { get; set; }
    public bool IsUserProfile { get; set; }
    public bool IsValidated { get; set; }
    [Required]
    [Column(TypeName = "datetime2")]
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    [Required]
    [Column(TypeName = "datetime2")]
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
    [Required]
    public Guid OwnerId { get; set; }
    public int Version { get; set; }
    public bool IsDefault { get; set; }
    public int CloudProfileId { get; set; }
    public Guid? CloudProfilePublicId { get; set; }
    public ProfileType ProfileType { get; set; }
    public bool CustomInstructionUsed { get; set; }

    /// <summary>
    /// The NotMapped members are runtime state only. They are never stored, so a profile loaded
    /// from the database starts with them at their initialisers.
    /// </summary>
    [NotMapped]
    public int CurrentPageIndex { get; set; }

    [NotMapped]
    public string AlternateProfileName { get; set; } = string.Empty;

    [NotMapped]
    public int ParameterIdOffset;

    /// <summary>
    /// Every assignment marks all mappings dirty, even one that sets the same value again. With
    /// ProfilePages null, only the index is stored.
    /// </summary>
    private int _trackIndex;
    [NotMapped]
    public int TrackIndex
    {
        get => _trackIndex;
        set
        {
            _trackIndex = value;
            //Needed because the hardware profile does not lose focus, so
            //the checks for device value dirty while changing don't happen and
            //ExecuteUpdate won't update the track/plugin indexes
            if (this.ProfilePages is not null)
            {
                foreach (ProfilePage page in this.ProfilePages)
                {
                    foreach (Parameters.ParameterMapping mapping in page.ParameterMappings)
                    {
                        mapping.DeviceValueDirty = true;
                    }
                }
            }
        }
    }
    private int _pluginIndex;
    [NotMapped]
    public int PluginIndex
    {
        get => _pluginIndex;
        set
        {
            _pluginIndex = value;
            if (this.ProfilePages is not null)
            {
                //Needed because the hardware profile does not lose focus, so
                //the checks for device value dirty while changing don't happen and 
                //ExecuteUpdate won't update the track/plugin indexes
                foreach (ProfilePage page in this.ProfilePages)
                {
                    foreach (Parameters.ParameterMapping mapping in page.ParameterMappings)
                    {
                        mapping.DeviceValueDirty = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is a hack to make parameter mappings send a nudge when we have finished setting up the initial run of uising a profile for the first time. 
    /// This is mostly so that we don't have to nudge in the creation and changing of a parameter mapping, as doing either of these by definition
    /// actually causes that plugin to be used, thus a nudge to happen on the page and parameter. 
    /// </summary>
    [NotMapped]
    public bool BeingSetup = true;

    public Profile()
    {
    }

    /// <summary>
    /// Id and PluginId stay zero and Plugin null, so the copy is inserted as a new row under
    /// whatever plugin it is attached to. Pages and their mappings are copied, so ResetIds on the
    /// copy leaves the original's pages as they are. CloudProfileId, CloudProfilePublicId,
    /// ProfileType and CustomInstructionUsed are not carried over and keep their defaults.
    /// </summary>
    public Profile(Profile profile)
    {
        Id = 0;
        PluginId = 0;
        Plugin = null;
        Name = profile.Name;
        PrimaryColorOverride = profile.PrimaryColorOverride;
        SecondaryColorOverride = profile.SecondaryColorOverride;
        ProfilePages = profile.ProfilePages?.Select(page => new ProfilePage
        {
            PageIndex = page.PageIndex,
            PageName = page.PageName,
            ParameterMappings = page.ParameterMappings?.Select(mapping =>
            {
                var copy = new Parameters.ParameterMapping();
                copy.CopyFrom(mapping);
                return copy;
            }).ToList()!,
        }).ToList()!;
        IsUserProfile = profile.IsUserProfile;
        IsValidated = profile.IsValidated;
        CreatedAt = profile.CreatedAt;
        UpdatedAt = profile.UpdatedAt;
        OwnerId = profile.OwnerId;
        Version = profile.Version;
        IsDefault = profile.IsDefault;
    }

    /// <summary>
    /// Zeroing keys and repointing navigations makes EF treat every page and mapping as a new row
    /// owned by this profile. Null ProfilePages or null ParameterMappings are skipped.
    /// </summary>
    public void ResetIds()
    {
        if (ProfilePages is not null)
        {
            foreach (ProfilePage page in ProfilePages)
            {
                page.Id = 0;
                page.ProfileId = 0;
                page.Profile = this;
                if (page.ParameterMappings is not null)
                {
                    foreach (Parameters.ParameterMapping mapping in page.ParameterMappings)
                    {
                        mapping.Id = 0;
                        mapping.ProfilePageId = 0;
                        mapping.ProfilePage = page;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ableton-internal plugins get their mapping types inferred. Otherwise Steps is assigned to
    /// itself so that its setter runs again. A null plugin takes the second path.
    /// </summary>
    public void SetSteps(Plugin? plugin)
    {
        if (ProfilePages is not null)
        {
            foreach (ProfilePage page in ProfilePages)
            {
                foreach (Parameters.ParameterMapping mapping in page.ParameterMappings)
                {
                    if (plugin is not null && plugin.Format == PluginFormat.AbletonInternal)
                        mapping.InferTypesFromAbletonNativeParameter();
                    else
                        mapping.Steps = mapping.Steps;
                }
            }
        }
    }
}
