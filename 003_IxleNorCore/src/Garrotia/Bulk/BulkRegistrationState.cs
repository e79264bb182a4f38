/*
 * Result of checking a device's bulk registration, from working to unrepairable.
 */
namespace IxleNor.Core.Garrotia.Bulk;

public enum BulkRegistrationState
{
	Working,
	FirmwareTooOld,
	NeedsReregistration,
	Unrepairable
}
