using System.Globalization;

namespace IxleNor.Core.Plans;

/// <summary>
/// HMAC seal over a <see cref="GarrotiaGrant"/>'s two timestamps - the ticks
/// rendered through <c>InvariantCulture</c>, because a culture-varying field
/// would change the signed bytes from one machine to the next. The purpose
/// string binds the signature to this artifact so a signed timestamp from
/// another record type never verifies against a grant.
/// </summary>
public static class GarrotiaGrantSeal
{
    /// <summary>
    /// The purpose string is part of every signed input, so changing it makes every grant sealed
    /// under the old value fail verification.
    /// </summary>
    private const string Purpose = "garrotia-grant/v1";

    /// <summary>
    /// Both timestamps are sealed, so moving either one forward by editing the stored grant breaks
    /// the signature.
    /// </summary>
    public static GarrotiaGrant Create(DateTime lastSeenUtc, DateTime latestObservedUtc, byte[] key) =>
        new()
        {
            LastSeenUtc = lastSeenUtc,
            LatestObservedUtc = latestObservedUtc,
            Signature = LocalRecordSeal.Sign(key, Purpose, Fields(lastSeenUtc, latestObservedUtc)),
        };

    public static bool Verify(GarrotiaGrant grant, byte[] key) =>
        LocalRecordSeal.Verify(
            grant.Signature,
            key,
            Purpose,
            Fields(grant.LastSeenUtc, grant.LatestObservedUtc)
        );

    /// <summary>
    /// Fields are ordered: last-seen first, then latest-observed. Swapping them would make every
    /// existing signature fail.
    /// </summary>
    private static string[] Fields(DateTime lastSeenUtc, DateTime latestObservedUtc) =>
        [
            lastSeenUtc.Ticks.ToString(CultureInfo.InvariantCulture),
            latestObservedUtc.Ticks.ToString(CultureInfo.InvariantCulture),
        ];
}
