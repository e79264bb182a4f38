/*
 * the fields a SysEx template placeholder can stand for.
 */
namespace IxleNor.Core.Controllers.Definitions;

public enum TemplateField { Value, R, G, B, Address, Number }
