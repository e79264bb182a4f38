/*
 * pulls the `exp` claim out of a jwt's middle segment and returns it as a utc DateTime, or null
 * when the token is missing, malformed, unparseable or has no integer `exp`; DecodeBase64Url turns
 * base64url back into padded base64 so Convert can read it.
 */
using System.Text.Json;

namespace IxleNor.Core.Cloud;

/// <summary>
/// reads a jwt's expiry without verifying it (we only need the `exp` claim).
/// </summary>
public static class JwtPayload
{
    public static DateTime? ReadExpiry(string? jwt)
    {
        if (string.IsNullOrWhiteSpace(jwt))
        {
            return null;
        }
        string[] parts = jwt.Split('.');
        if (parts.Length != 3)
        {
            return null;
        }
        try
        {
            byte[] bytes = DecodeBase64Url(parts[1]);
            using var doc = JsonDocument.Parse(bytes);
            if (doc.RootElement.TryGetProperty("exp", out JsonElement exp) && exp.TryGetInt64(out long seconds))
            {
                return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
            }
        }
        catch
        {
            // unparseable -> treat as no expiry info
        }
        return null;
    }

    private static byte[] DecodeBase64Url(string segment)
    {
        string normal = segment.Replace('-', '+').Replace('_', '/');
        // pad brings the length up to a multiple of 4, e.g. length 10 gives (4 - 2) % 4 = 2 '='
        // signs and length 12 gives 0.
        int pad = (4 - normal.Length % 4) % 4;
        return Convert.FromBase64String(normal + new string('=', pad));
    }
}
