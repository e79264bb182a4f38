namespace IxleNor.Core.Daw;

public enum DawCommandType
{
    NextDevice,
    PreviousDevice,
    NextPage,
    PreviousPage,
    Undo,
    Redo,
    /// <summary>toggle of the focused device's bypass state.</summary>
    BypassToggle,
    NextTrack,
    PreviousTrack,
    NextPreset,
    PreviousPreset,
}
