/*
 * Entity that pairs one profile with one controller layout and owns the slot rows built for that
 * pairing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Core.Profiles;

/// <summary>
/// The unique composite index allows at most one row for each profile and layout pair.
/// </summary>
[Index(nameof(ProfileId), nameof(ControllerLayoutId), IsUnique = true)]
public class TranslatedProfile
{
    [Key] public int Id { get; set; }

    [Required] public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    [Required] public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    public int ProfileId { get; set; }
    public int ControllerLayoutId { get; set; }

    public ICollection<TranslatedProfileSlot> Slots { get; set; } = [];
}
