namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Says which screen slot a text package fills.
/// </summary>
public enum StringType : byte
{
	Terminator 	= 0x00, /* Final (or only) chunk */
	Message 	= 0x02, /* Device notifications, errors, etc. */
	Info0Label	= 0x08,
	Info0Title	= 0x09,
	Info1Label 	= 0x0A,
	Info1Title 	= 0x0B,
	Info2Label 	= 0x0C,
	Info2Title 	= 0x0D,
	Info3Label 	= 0x0E,
	Info3Title 	= 0x0F,
	/// <summary>
	/// Slots run from this base value upward, so Value3 is 0x13.
	/// </summary>
	Value0 		= 0x10,	/* Value0 - Value11 */
	/// <summary>
	/// Label5 is 0x25.
	/// </summary>
	Label0 		= 0x20,	/* Label0 - Label11, used for plugin info text display */
	/// <summary>
	/// Button11 is 0x3B.
	/// </summary>
	Button0 	= 0x30,	/* Used for button labels  - Button0 - Button11 */
	/// <summary>
	/// Long text is sent in chunks: the middle chunks use this value and the last one uses
	/// Terminator.
	/// </summary>
	Continuation = 0xFF /* Intermediate chunk: random 8-bit routing ID */
}
