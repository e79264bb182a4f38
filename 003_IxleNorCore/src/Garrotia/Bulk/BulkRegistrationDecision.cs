using IxleNor.Core.Garrotia.Firmware;

namespace IxleNor.Core.Garrotia.Bulk;

/// <summary>The pure decision behind <c>controller auto fix</c> and the startup steering.</summary>
public static class BulkRegistrationDecision
{
    /// <summary>The first firmware (0.5.0) whose WinUSB settings descriptors name the bulk channel.</summary>
    public static readonly FirmwareVersion FirstWithWinUsbDescriptors = new(0, 5, 0);

    /// <summary>Picks the state from the two probes' results.</summary>
    public static BulkRegistrationState Decide(FirmwareVersion firmware, bool opens, bool reregistered)
    {
        // A channel that already opens wins over every firmware check, so old firmware that works
        // still reports Working.
        if (opens) return BulkRegistrationState.Working;
        // Below 0.5.0, re-registration cannot help, so the reregistered flag is ignored here.
        if (firmware < FirstWithWinUsbDescriptors) return BulkRegistrationState.FirmwareTooOld;
        // If a re-registration was already tried and the channel still fails, the state is final
        // rather than looping.
        return reregistered ? BulkRegistrationState.Unrepairable : BulkRegistrationState.NeedsReregistration;
    }
}
