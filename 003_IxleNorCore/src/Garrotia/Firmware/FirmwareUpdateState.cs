/*
 * Result of comparing device firmware with the available firmware version.
 */
namespace IxleNor.Core.Garrotia.Firmware;

public enum FirmwareUpdateState
{
	UpToDate,
	UpdateAvailable,
	DeviceNewer
}
