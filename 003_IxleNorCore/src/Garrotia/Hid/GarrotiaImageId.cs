namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// The id of an image, computed from its bytes.
/// </summary>
public static class GarrotiaImageId
{
    /// <summary>
    /// FNV-1a 32 over the image bytes. Never zero.
    /// </summary>
    public static uint Compute(byte[] data)
    {
        // This is the FNV-1a 32 bit offset basis. Changing it, or the prime below, changes every
        // image id.
        uint hash = 0x811c9dc5;
        foreach (byte b in data)
        {
            hash ^= b;
            hash *= 0x01000193;
        }
        // A hash of zero is mapped to 1, because zero means no background image in the page setup.
        return hash == 0 ? 1u : hash;
    }
}
