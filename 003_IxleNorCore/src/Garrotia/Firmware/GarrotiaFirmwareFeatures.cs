using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Firmware;

/// <summary>
/// Which feature you can activate based on dial firmware version
/// </summary>
public static class GarrotiaFirmwareFeatures
{
	/// <summary>
	/// Versions below 1.1.0 do not draw the ripple.
	/// </summary>
	static readonly FirmwareVersion RippleSince = new(1, 1, 0);

	/// <summary>
	/// An unknown firmware version, passed as null, is treated as not supporting ripple.
	/// </summary>
	public static bool DrawsRipple(FirmwareVersion? firmware) => 
		firmware is { } v && v >= RippleSince;
}
