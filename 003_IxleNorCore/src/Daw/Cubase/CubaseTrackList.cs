namespace IxleNor.Core.Daw.Cubase;

///<inheritdoc />
public sealed record CubaseTrackList(IReadOnlyList<(int Index, string Name)> Tracks) : CubaseInbound;
