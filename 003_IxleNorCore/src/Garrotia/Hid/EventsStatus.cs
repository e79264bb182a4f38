namespace IxleNor.Core.Garrotia.Hid;

/// <summary>
/// Status bits in this namespace; they mirror the device enum and share its numbers.
/// </summary>
public enum EventsStatus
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
	Btn0, /* Task Left Button */
	Btn1, /* Task Middle Button */
	Btn2, /* Task Right Button */
	Btn3,
	Btn4,
	Btn5,
	Btn6,
	Btn7,
	Btn8,
	Btn9,
	Btn10,
	Btn11,
	/// <summary>
	/// Nav0 to Nav2 are bits 28 to 30, and Sw16 comes last at 31.
	/// </summary>
	Nav0, /* Navigation Swipe Left */
	Nav1, /* Navigation Swipe Down */
	Nav2, /* Navigation Swipe Right */
	Sw16 /* Bypass toggle switch */
}
