using System.ComponentModel.DataAnnotations;
using IxleNor.Core.Sync;

namespace IxleNor.Core.Plans;

/// <summary>
/// The last signed account state the device accepted.
/// </summary>
public class CachedEntitlement
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// The account whose state is cached. It is part of the signed fields, so
    /// a copied row cannot cross an account boundary.
    /// </summary>
    [Required]
    public string UserId { get; set; } = string.Empty;

    [Required]
    public string Tier { get; set; } = string.Empty;
    /// <summary>
    /// Status and the period fields are not Required, but they are still covered by the signature.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public DateTime? CurrentPeriodEnd { get; set; }
    public bool CancelAtPeriodEnd { get; set; }

    [Required]
    public string Signature { get; set; } = string.Empty;
}

/// <summary>
/// Signs and verifies a <see cref="CachedEntitlement"/>'s fields with a
/// device key.
/// </summary>
public static class CachedEntitlementSeal
{
    /// <summary>
    /// The purpose string keeps a signature made for another record type from verifying here.
    /// </summary>
    private const string Purpose = "cached-entitlement/v1";

    public static void Sign(CachedEntitlement entitlement, byte[] key) =>
        entitlement.Signature = LocalRecordSeal.Sign(key, Purpose, Fields(entitlement));

    public static bool Verify(CachedEntitlement entitlement, byte[] key) =>
        LocalRecordSeal.Verify(entitlement.Signature, key, Purpose, Fields(entitlement));

    /// <summary>
    /// The order and formatting of these fields are part of the signature. Changing either makes
    /// every stored signature fail to verify. A null period end becomes "" and the flag becomes "1"
    /// or "0".
    /// </summary>
    private static string[] Fields(CachedEntitlement e) =>
    [
        e.UserId,
        e.Tier,
        e.Status,
        e.CurrentPeriodEnd?.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
        e.CancelAtPeriodEnd ? "1" : "0",
    ];
}
