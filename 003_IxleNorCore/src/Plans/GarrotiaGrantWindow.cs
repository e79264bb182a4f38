namespace IxleNor.Core.Plans;

/// <summary>
/// Whether a seal-verified <see cref="GarrotiaGrant"/> still authorizes Garrotia at
/// a given moment: a fixed window after its last refresh, clamped for a clock
/// set backwards. The subscription period is not involved - the window is
/// time-boxed. One definition shared by every reader of the grant, so a
/// change to the window or the clamp cannot reach only some of them.
/// </summary>
public static class GarrotiaGrantWindow
{
    /// <summary>
    /// How long one refresh keeps Garrotia working, measured from the last online
    /// refresh (the grant's <c>LastSeenUtc</c>).
    /// </summary>
    public static readonly TimeSpan Length = TimeSpan.FromDays(30);

    /// <summary>
    /// How far the clock may sit behind the latest time ever observed before
    /// the window is clamped instead of extended - so a clock set backwards
    /// cannot reach new time. Deliberately generous so that ordinary drift
    /// does not read as manipulation.
    /// </summary>
    public static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromHours(1);

    /// <summary>
    /// Passes only when now is at most an hour behind both stored times and no more than 30 days
    /// past LastSeenUtc. Example: last refresh at day 0 still grants on day 30, fails on day 31,
    /// and fails at day 10 if LatestObservedUtc is day 12.
    /// </summary>
    public static bool Grants(GarrotiaGrant grant, DateTime nowUtc) =>
        nowUtc >= grant.LatestObservedUtc - ClockRollbackTolerance
        && nowUtc >= grant.LastSeenUtc - ClockRollbackTolerance
        && nowUtc - grant.LastSeenUtc <= Length;
}
