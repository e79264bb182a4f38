namespace IxleNor.Core.Daw;

/// <summary>
/// One entry of the host's ordered track list.
/// </summary>
/// <param name="Name">Track display name.</param>
/// <param name="Index">Host-side track index, in the host's own track order.</param>
public record TrackListItem(string Name, int Index);
