namespace IxleNor.Core.Profiles;

/// <summary>
/// Embedded default background images used when plugins don't have custom images
/// </summary>
public enum DefaultBackgroundImages
{
	/// <summary>
	/// Default background image
	/// </summary>
	Default = 1,

	/// <summary>
	/// Values start at 1, so 0 stands for no default image.
	/// </summary>
	GarrotiaDefault = 2,

	AbletonDefault = 3
}
