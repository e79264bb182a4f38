/*
 * which aspect of a control an output message drives.
 */
namespace IxleNor.Core.Controllers.Definitions;

public enum OutputPart { Value, Color, Brightness }
