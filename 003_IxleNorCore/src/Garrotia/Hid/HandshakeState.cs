/*
 * Byte-backed handshake states for the device link, including DFU mode.
 */
namespace IxleNor.Core.Garrotia.Hid;

public enum HandshakeState : byte
{
	Init 		= 0x00,
	Run 		= 0x01,
	Error 		= 0x02,
	Restart 	= 0x03,
	Dfu 		= 0x04,
	Message		= 0x05
}
