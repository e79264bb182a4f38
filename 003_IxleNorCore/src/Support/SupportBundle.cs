using System.IO.Compression;
using System.Security.Cryptography;

namespace IxleNor.Core.Support;

/// <summary>
/// Packs and seals a support bundle: one zip archive encrypted so that only the
/// holder of the private key can read it. AES-256-GCM for the entries, RSA-OAEP
/// for the key.
///
/// The bytes are the whole artifact: written to disk, shared, pasted in an issue,
/// they fail closed the same everywhere.
/// </summary>
public static class SupportBundle
{
    /// <summary>
    /// These sizes are part of the container layout; changing one breaks reading bundles already
    /// sealed.
    /// </summary>
    private const int NonceSize = 12;
    private const int TagSize = 16;
    /// <summary>
    /// 256 bits is 32 bytes, the AES-256 key length.
    /// </summary>
    private const int AesKeySize = 256 / 8;

    /// <summary>
    /// Zip the entries and seal the archive — AES-256-GCM with a fresh random key,
    /// the key RSA-OAEP-wrapped to the given public key.
    /// </summary>
    /// <remarks>
    /// Format (little-endian): [u16 wrapped-key length][wrapped key][12-byte nonce]
    /// [16-byte tag][ciphertext]. The tag precedes the ciphertext on purpose, so a
    /// reader can slice the container at fixed offsets.
    /// </remarks>
    public static byte[] PackAndSeal(
        IReadOnlyList<(string Name, Func<Stream> Open)> entries,
        string publicKeyPem)
    {
        ArgumentNullException.ThrowIfNull(entries);

        var plaintext = Zip(entries);

        var aesKey = RandomNumberGenerator.GetBytes(AesKeySize);
        // The key is new for every bundle, so a random nonce is never reused under the same key.
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        // GCM adds no padding, so the ciphertext is exactly as long as the zip.
        var ciphertext = new byte[plaintext.Length];
        using (var gcm = new AesGcm(aesKey, TagSize))
        {
            gcm.Encrypt(nonce, plaintext, ciphertext, tag);
        }

        // The key rides wrapped — the only thing RSA is ever asked to do, not the archive.
        using var rsa = RSA.Create();
        rsa.ImportFromPem(publicKeyPem);
        var wrappedKey = rsa.Encrypt(aesKey, RSAEncryptionPadding.OaepSHA256);
        // The length header is a u16. OAEP output is the size of the RSA modulus, e.g. 256 bytes
        // for a 2048-bit key, well under 65535.
        if (wrappedKey.Length > ushort.MaxValue)
        {
            throw new InvalidOperationException("Wrapped key exceeds addressable length.");
        }

        using var sealed_ = new MemoryStream();
        // Low byte first (little-endian): a length of 256 is written as 0x00 then 0x01.
        sealed_.WriteByte((byte)(wrappedKey.Length & 0xFF));
        sealed_.WriteByte((byte)((wrappedKey.Length >> 8) & 0xFF));
        sealed_.Write(wrappedKey);
        sealed_.Write(nonce);
        sealed_.Write(tag);
        sealed_.Write(ciphertext);
        return sealed_.ToArray();
    }

    /// <summary>
    /// The exact inverse of <see cref="PackAndSeal"/>, under the private key: opens
    /// the bundle and hands each archive entry to <paramref name="onEntry"/>.
    /// </summary>
    public static void UnsealAndUnpack(
        byte[] bundle,
        string privateKeyPem,
        Action<string, Stream> onEntry)
    {
        ArgumentNullException.ThrowIfNull(bundle);
        ArgumentNullException.ThrowIfNull(onEntry);

        if (bundle.Length < 2)
        {
            throw new FormatException("Bundle is too short to contain a wrapped-key length header.");
        }
        var offset = 0;
        // C# evaluates operands left to right, so the first offset++ reads the low byte, matching
        // the writer.
        int wrappedKeyLength = bundle[offset++] | (bundle[offset++] << 8);
        // Example with a 2048-bit key: 2 + 256 + 12 + 16 = 286 bytes. An empty ciphertext still
        // passes this check.
        var minimumLength = 2 + wrappedKeyLength + NonceSize + TagSize;
        if (bundle.Length < minimumLength)
        {
            throw new FormatException($"Bundle is truncated: expected at least {minimumLength} bytes, got {bundle.Length}.");
        }

        var wrappedKey = bundle.AsSpan(offset, wrappedKeyLength).ToArray();
        offset += wrappedKeyLength;
        var nonce = bundle.AsSpan(offset, NonceSize).ToArray();
        offset += NonceSize;
        var tag = bundle.AsSpan(offset, TagSize).ToArray();
        offset += TagSize;
        var ciphertext = bundle.AsSpan(offset).ToArray();

        using var rsa = RSA.Create();
        rsa.ImportFromPem(privateKeyPem);
        var aesKey = rsa.Decrypt(wrappedKey, RSAEncryptionPadding.OaepSHA256);

        var plaintext = new byte[ciphertext.Length];
        using (var gcm = new AesGcm(aesKey, TagSize))
        {
            // A wrong key, nonce or tag makes this throw, so onEntry never sees unauthenticated
            // bytes.
            gcm.Decrypt(nonce, ciphertext, tag, plaintext);
        }

        Unzip(plaintext, onEntry);
    }

    private static byte[] Zip(IReadOnlyList<(string Name, Func<Stream> Open)> entries)
    {
        using var payload = new MemoryStream();
        // leaveOpen keeps payload usable after the archive is disposed. Disposing writes the
        // central directory, so ToArray must come after this block.
        using (var zip = new ZipArchive(payload, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (name, open) in entries)
            {
                using var entry = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
                using var source = open();
                source.CopyTo(entry);
            }
        }
        return payload.ToArray();
    }

    private static void Unzip(byte[] plaintext, Action<string, Stream> onEntry)
    {
        using var payload = new MemoryStream(plaintext);
        using var zip = new ZipArchive(payload, ZipArchiveMode.Read);
        foreach (var entry in zip.Entries)
        {
            // The entry stream is disposed once onEntry returns, so the callback must finish
            // reading it before then.
            using var source = entry.Open();
            onEntry(entry.FullName, source);
        }
    }
}
