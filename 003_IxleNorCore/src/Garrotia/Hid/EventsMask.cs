namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Bit positions in the event mask, counted from zero.
/// </summary>
public enum EventsMask
{
	Sw0, /* Center button (t-button) */
	Sw1, /* X-button */
	Sw2, /* Y-button */
	Sw3,
	Sw4,
	Sw5,
	Sw6,
	Sw7,
	Sw8,
	Sw9,
	Sw10,
	Sw11,
	Sw12, /* Selector click */
	Sw13, /* Page click */
	Sw14, /* Undo button */
	Sw15, /* Redo button */
	/// <summary>
	/// Par0 to Par11 take bits 16 to 27, one for each of the twelve knobs.
	/// </summary>
	Par0, /* PAR0 rotation */
	Par1, /* PAR1 rotation */
	Par2, /* PAR2 rotation */
	Par3, /* PAR3 rotation */
	Par4, /* PAR4 rotation */
	Par5, /* PAR5 rotation */
	Par6, /* PAR6 rotation */
	Par7, /* PAR7 rotation */
	Par8, /* PAR8 rotation */
	Par9, /* PAR9 rotation */
	Par10, /* PAR10 rotation */
	Par11, /* PAR11 rotation */
	ParamTap, /* Parameter knob tap */
	/// <summary>
	/// Bits 29 are not assigned; Touch is pinned at 30, which makes Sw16 31.
	/// </summary>
	Touch = 30, /* Unused in event message */
	Sw16 /* Bypass toggle switch */
}
