namespace IxleNor.Core.Garrotia.Hid;

// Direction of the center navigation gesture: None/Up/Down/Left/Right.
// EventsStatus.Nav0/Nav1/Nav2 carry the Left/Down/Right swipes.
public enum Navigation
{
	/// <summary>
	/// Swipe directions only; Up has no Nav bit in EventsStatus.
	/// </summary>
	None,
	Up,
	Down,
	Left,
	Right
}
