/*
 * Fixed payload length, in bytes, shared by device packages.
 */
namespace IxleNor.Core.Devices;

public static class PackageConstants
{
	public const int PayloadSize = 32;
}
