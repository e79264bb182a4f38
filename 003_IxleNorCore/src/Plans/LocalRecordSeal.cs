using System.Security.Cryptography;
using System.Text;

namespace IxleNor.Core.Plans;

/// <summary>
/// The ownership seal for records written outside the account system -
/// currently the Garrotia grant.
///
/// <para>
/// <b>Key contract:</b> the caller passes the key. This type owns no
/// storage, no derivation and no fallback - it is handed the key and does
/// arithmetic. Deriving that key is the caller's job.
/// </para>
/// </summary>
public static class LocalRecordSeal
{
    /// <summary>
    /// HMAC-SHA256 output length. A decoded signature of any other length is rejected before
    /// comparison.
    /// </summary>
    private const int SignatureSize = 32;

    /// <summary>
    /// A tamper-evident seal over an ordered set of fields.
    /// <c>purpose</c> names the record type - it is inside the HMAC, so a
    /// signature made for one type can never verify as another. Each field is
    /// length-prefixed so the concatenation is unambiguous.
    /// </summary>
    public static string Sign(byte[] key, string purpose, params string[] fields) =>
        Convert.ToBase64String(Hash(key, purpose, fields));

    /// <summary>
    /// Constant-time check of <paramref name="signature"/> against the fields.
    /// A record whose signature was edited, or whose fields were edited, fails
    /// here; a lost or replaced key makes every old record fail.
    /// </summary>
    public static bool Verify(string signature, byte[] key, string purpose, params string[] fields)
    {
        // The buffer is exactly the HMAC size. TryFromBase64String fails on input that decodes to
        // more bytes, and the written check rejects shorter input.
        Span<byte> provided = stackalloc byte[SignatureSize];
        if (
            !Convert.TryFromBase64String(signature, provided, out var written)
            || written != SignatureSize
        )
        {
            // Malformed base64 or a wrong length returns false rather than throwing.
            return false;
        }

        return CryptographicOperations.FixedTimeEquals(provided, Hash(key, purpose, fields));
    }

    private static byte[] Hash(byte[] key, string purpose, string[] fields)
    {
        // '|' separates and the length prefix frames, so no field value can
        // bleed into its neighbour.
        var builder = new StringBuilder(purpose);
        foreach (var field in fields)
        {
            // Example: purpose "p" with fields "a|b" and "c" gives "p|3:a|b|1:c". This cannot
            // collide with the fields "a" and "b|c", which give "p|1:a|3:b|c".
            builder.Append('|').Append(field.Length).Append(':').Append(field);
        }

        // The length prefix counts UTF-16 chars while the hash input is UTF-8. Only the framing
        // needs to be consistent between Sign and Verify.
        return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(builder.ToString()));
    }
}
