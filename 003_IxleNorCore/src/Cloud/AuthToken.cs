using System.ComponentModel.DataAnnotations;

namespace IxleNor.Core.Cloud;

/// <summary>
/// persisted authorization. refresh token is the long-lived secret; access token is its short-lived sibling,
/// cached until it lapses so we don't re-authenticate on every launch.
/// </summary>
public class AuthToken
{
    [Key]
    public int Id { get; set; }

    [Required]
    public string UserId { get; set; } = string.Empty;

    public string? Email { get; set; }

    [Required]
    public string RefreshToken { get; set; } = string.Empty;

    /// <summary>
    /// Null when no access token is cached; the refresh token remains the source for getting a new
    /// one.
    /// </summary>
    public string? AccessToken { get; set; }

    /// <summary>
    /// Kept in UTC, so it can be compared directly with the time read from the token's exp claim.
    /// </summary>
    public DateTime? AccessTokenExpiresUtc { get; set; }
}
