namespace IxleNor.Core.Daw;

/// <summary>
/// What a sidebar owner addresses. <c>-1</c> marks a selector that follows the DAW's selection
/// instead of a fixed position.
/// </summary>
/// <remarks>
/// Some DAWs (Logic) switch a device's parameter page by its name alone — addressing the selected
/// track keeps that page identity intact, while indices always land on a default page. The stable-id
/// fields carry the device where the coordinates cannot: <paramref name="TrackUid"/> names the owning
/// track (empty when it cannot be known), <paramref name="Instance"/> what same-named device on that
/// track is meant — both only where the indices may be -1. Positions stay first so the controller's
/// two-int literals keep reading as (track, device).
/// </remarks>
public readonly record struct DawTarget(
    int TrackIndex,
    int DeviceIndex,
    string TrackUid = "",
    int Instance = 0
)
{
    /// <summary>The target that follows the DAW's current selection.</summary>
    public static DawTarget Selected { get; } = new(TrackIndex: -1, DeviceIndex: -1);

    /// <summary>True when the target follows the selection rather than naming a device.</summary>
    public bool IsSelected => TrackIndex < 0 || DeviceIndex < 0;

    /// <inheritdoc />
    public override string ToString() =>
        IsSelected
            ? "selected"
            : (TrackUid.Length > 0
                  ? $"track {TrackIndex} ({TrackUid}) device {DeviceIndex}"
                  : $"track {TrackIndex} device {DeviceIndex}")
              + (Instance > 0 ? $" #{Instance}" : "");
}
