namespace IxleNor.Core.Devices;

/// <summary>
/// Top and bottom info areas of the device screen.
/// </summary>
public enum InfoSelector
{
	Top,
	Bottom
}

public enum Navigation
{
	None,
	Up,
	Down,
	Left,
	Right
}

/// <summary>
/// Bit positions in the status report; Sw16 follows the swipes, so its value is 31, not 16.
/// </summary>
public enum EventsStatus
{
	Sw0,
	Sw1,
	Sw2,
	Sw3,
	Sw4,
	Sw5,
	Sw6,
	Sw7,
	Sw8,
	Sw9,
	Sw10,
	Sw11,
	Sw12,
	Sw13,
	Sw14,
	Sw15,
	/// <summary>
	/// Btn0 to Btn11 sit at 16 to 27, right after the sixteen switches.
	/// </summary>
	Btn0, /* Left Info Selector */
	Btn1, /* Left Info Selector */
	Btn2, /* Left Info Selector */
	Btn3, /* Left Info Selector */
	Btn4, /* Right Info Selector */
	Btn5, /* Right Info Selector */
	Btn6, /* Right Info Selector */
	Btn7, /* Right Info Selector */
	Btn8, /* Left Action Button */
	Btn9, /* Right Action Button */
	Btn10, /* Undo Button */
	Btn11, /* Redo Button */
	Swipe0,
	Swipe1,
	Swipe2,
	Sw16
}

/// <summary>
/// Sw16 is 31 here too, after Touch at 30.
/// </summary>
public enum EventsEvent
{
	Sw0,
	Sw1,
	Sw2,
	Sw3,
	Sw4,
	Sw5,
	Sw6,
	Sw7,
	Sw8,
	Sw9,
	Sw10,
	Sw11,
	Sw12,
	Sw13,
	Sw14,
	Sw15,
	En0,
	En1,
	En2,
	En3,
	En4,
	En5,
	En6,
	En7,
	En8,
	En9,
	En10,
	En11,
	En12,
	En13,
	Touch,
	Sw16
}

public enum LedIntensity
{
	Low,
	Medium,
	High
}

public enum FineTuningGranularity
{
	Fine,
	Medium,
	Coarse
}
