namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// The first byte of every package gives its type.
/// </summary>
public enum PackageType : byte
{
	Handshake 					= 0x01, /* Handshake state */
	Text 						= 0x04, /* A text package, see StringType */
	ImageRequest 				= 0x05, /* Background image request from device: Device requests a background image for the current profile */
	ImageStart 					= 0x06, /* Background image start: Indicates start of background image transfer */
	/// <summary>
	/// One image is sent as several of these chunks.
	/// </summary>
	ImageData 					= 0x07, /* Background image data: Contains chunk of image data (max 1536 bytes payload) */
	/// <summary>
	/// Tells the device how many info texts and values to draw.
	/// </summary>
	PageSetup					= 0x10, /* Number of displayed top and bottom info texts, number of parameters / values to display */
	Type 						= 0x11, /* The parameter type used by Ableton */
	Position 					= 0x12, /* The value position of the parameter */
	Events						= 0x13, /* Events of buttons and knobs */
	/// <summary>
	/// The twelve knobs don't fit in one package, so the settings are split at PAR4: knobs 0 to 4
	/// go here, 5 to 11 in EncoderConfig2.
	/// </summary>
	EncoderConfig1 				= 0x14, /* (PAR0-PAR4) Steps | Granularity | InfinityMode | Min | Max | DeviceParamIndex | Range (1 Package is always 32 Byte [1 Byte MessageType, 1 Byte Struct Content offset, 30 Byte Struct Content]) */
	EncoderConfig2 				= 0x15, /* (PAR5-PAR11) Steps | Granularity | InfinityMode | Min | Max | DeviceParamIndex | Range (1 Package is always 32 Byte [1 Byte MessageType, 1 Byte Struct Content offset, 30 Byte Struct Content]) */
	/// <summary>
	/// Here the type sits at the top of the byte range, away from the others.
	/// </summary>
	DeviceInfo					= 0xEF  /* Device information package (Firmware Version) */
}
