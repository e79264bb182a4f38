/*
 * Stores a plugin's background image as an Entity Framework entity with a key, required image
 * bytes and an optional blob name.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace IxleNor.Core.Plugins;

/// <summary>
/// A plugin's background image.
/// </summary>
public class PluginBackgroundImage
{
    [Key]
    public int Id { get; set; }

    [Required]
    public required byte[] ImageData { get; set; }

    public string? BlobName { get; set; }
}
