namespace IxleNor.Core.Controllers;

/// output-selection strategy. integers are the wire format on layout.view.
public enum ControllerView
{
    /// changes scope to whatever is currently focused in the dawproxy
    Follow = 0,
    /// locks the controller to a specific track name, on the connected daw
    Track = 1,
    /// like Track but pinned to a sticky track id that survives renames and reorderings
    Pinned = 2,
}
