/*
 * Fixed hardware facts for the Garrotia controller: USB vendor and product ids for normal and DFU
 * mode, control counts and display limits.
 */
namespace IxleNor.Core.Devices;

public static class GarrotiaDeviceInfo
{
	public const int VendorId = 0x3847;

	public const int ProductId = 0x0100;

	public const int ProductIdDfu = 0x0101;

	public const int NumberOfKnobs = 12;

	public const ushort PulsesPerRotation = 96;

	/// <summary>
	/// One more than PulsesPerRotation (96 + 1 = 97).
	/// </summary>
	public const ushort MaxNumberOfKnobSteps = 97;

	public const int NumberOfEncoders = 14;

	public const int NumberOfSoftButtons = 12;

	public const int NumberOfSwitches = 16;

	public const int MaxAllowedValuesForDiscreteControl = 32;

	public const int MaxParameterNameLength = 14;
}
