namespace IxleNor.Core.Daw.Cubase;

///<inheritdoc />
public sealed record CubaseTrackInfo(string Name, int Index, int NumberOfTracks, int NumberOfPluginsOnTrack, int? Color = null) : CubaseInbound;
