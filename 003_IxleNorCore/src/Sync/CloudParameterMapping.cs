namespace IxleNor.Core.Sync;

/// <summary>
/// One localised parameter for one plugin/game, as a sync profile records it.
///
/// Three coordinates: the display <see cref="Name"/>; the bridge
/// <see cref="Index"/> (exact in MultiGrip, which numbers its parameters
/// itself); and the bridge <see cref="UniqueId"/>, which Bridge 3.1 introduced
/// precisely because the others move — SimHub's ExtProp and plugins renumber
/// on edit.
///
/// A value record: mappings are created on demand (parsing one, building one
/// for tests) and compared (did the resolver match). A non-record would need
/// hand-written equality for no benefit.
/// </summary>
public sealed record CloudParameterMapping(string Name, int? Index = null, string? UniqueId = null);
