using System;
using IxleNor.Core.Garrotia.Hid;

namespace IxleNor.Core.Garrotia.Firmware;

/// <summary>
/// Decides whether the dial firmware needs updating.
/// </summary>
public static class FirmwareUpdateDecision
{
	/// <summary>how to handle updating dial firmware</summary>
	public static FirmwareUpdateState Decide(FirmwareVersion device, FirmwareVersion bundled) =>
		device.CompareTo(bundled) switch
		{
			< 0 => FirmwareUpdateState.UpdateAvailable,
			> 0 => FirmwareUpdateState.DeviceNewer,
			_   => FirmwareUpdateState.UpToDate,
		};
}
