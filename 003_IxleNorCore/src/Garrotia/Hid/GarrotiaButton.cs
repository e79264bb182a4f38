namespace IxleNor.Core.Garrotia.Hid;

// Which physical button went down, by the firmware's button number.
public enum GarrotiaButton
{
	/// <summary>
	/// Each value reuses the EventsMask bit of the same switch, so the two enums must stay in step.
	/// </summary>
	CenterTouch = (int)EventsMask.Sw0, /* Center button (t-button) */
	SelectorClick = (int)EventsMask.Sw12, /* Selector click */
	PageClick = (int)EventsMask.Sw13, /* Page click */
	Undo = (int)EventsMask.Sw14, /* Undo button */
	Redo = (int)EventsMask.Sw15, /* Redo button */
	/// <summary>
	/// 16 is given as a literal number, while EventsMask.Sw16 is 31.
	/// </summary>
	Bypass = 16, /* Bypass toggle switch */
}
