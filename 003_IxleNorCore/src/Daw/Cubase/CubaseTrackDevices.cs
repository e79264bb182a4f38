/*
 * Carries an inbound message listing a track's devices with index, name, vendor and format.
 */
namespace IxleNor.Core.Daw.Cubase;

public sealed record CubaseTrackDevice(int Index, string Name, string Vendor, string Format);

///<inheritdoc />
public sealed record CubaseTrackDevices(IReadOnlyList<CubaseTrackDevice> Devices) : CubaseInbound;
