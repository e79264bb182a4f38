/*
 * Records that CubaseSysex.Parse decodes incoming frames into.
 */
namespace IxleNor.Core.Daw.Cubase;

public abstract record CubaseInbound;

/// <summary>
/// Index and device count are each field's first raw byte, or 0 when the field is empty.
/// </summary>
public sealed record CubaseDeviceInfo(string Name, string Version, string Vendor, string Format,
    int Index, int NumberOfDevicesOnTrack) : CubaseInbound;
