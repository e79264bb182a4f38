/*
 * Immutable inbound Cubase message carrying parameter details for one target.
 */
namespace IxleNor.Core.Daw.Cubase;

public sealed record CubaseWatchedParameterInfoBatch(DawTarget Target, IReadOnlyList<CubaseWatchedParameterInfo> Parameters) : CubaseInbound;
