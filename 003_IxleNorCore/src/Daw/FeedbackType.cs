/*
 * Kinds of feedback message in the DAW layer: parameter, plugin, track, preset, undo/redo and
 * connection events, with Other as catch-all.
 */
namespace IxleNor.Core.Daw;

public enum FeedbackType
{
    ParameterInfo,
    ParameterTitle,
    ParameterUpdate,
    ParameterDisplayValueUpdate,
    ParameterProcessValueUpdate,
    PluginInfo,
    PluginInfoDone,
    NoPluginSelected,
    TrackInfo,
    DawDisconnected,
    UndoRedoState,
    PresetInfo,
    Other,
    Heartbeat,
    ParameterEditToggled,
}
