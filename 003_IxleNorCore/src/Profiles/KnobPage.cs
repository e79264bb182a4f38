namespace IxleNor.Core.Profiles;

/// <summary>A profile page: the values to draw on one view of the lens.</summary>
/// <param name="Knobs">One entry per encoder; index = encoder index. Null where empty.</param>
public readonly record struct KnobPage(string Name, ProfileKnob?[] Knobs);
