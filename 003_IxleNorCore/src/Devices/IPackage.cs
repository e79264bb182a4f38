/*
 * Anything that can be turned into raw bytes for the device.
 */
namespace IxleNor.Core.Devices;

public interface IPackage
{
	byte[] ToBytes();
}
