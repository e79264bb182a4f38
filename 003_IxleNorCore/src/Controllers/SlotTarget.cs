namespace IxleNor.Core.Controllers;

/// <summary>What one slot physically controls</summary>
public readonly record struct SlotTarget(string Owner, string Control);
