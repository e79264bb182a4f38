/*
 * Disposable DAW link that sends normalised parameter changes plus undo and redo commands.
 */
namespace IxleNor.Core.Daw;

public interface IDawService : IDisposable
{
    DawType DawType { get; }

    Task SendParameterChangeAsync(int trackIndex, int deviceIndex, int absoluteIndex, float normalizedValue);

    Task SendUndoAsync();

    Task SendRedoAsync();
}
