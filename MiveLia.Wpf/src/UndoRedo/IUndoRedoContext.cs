namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// One undoable step: its description and the actions that undo and redo it.
/// </summary>
public class UndoRedoStep
{
    internal readonly List<(Action Undo, Action Redo)> Actions = new();

    public string Description { get; }
    public ActionType Type { get; }
    public object Source { get; }

    internal UndoRedoStep(string description, ActionType type, object source)
    {
        Description = description;
        Type = type;
        Source = source;
    }
}

/// <summary>
/// The undo and redo history of a document.
/// </summary>
public interface IUndoRedoContext
{
    /// <summary>
    /// Steps that can be undone, the most recent first.
    /// </summary>
    IEnumerable<UndoRedoStep> UndoStack { get; }

    /// <summary>
    /// Steps that can be redone, the most recently undone first.
    /// </summary>
    IEnumerable<UndoRedoStep> RedoStack { get; }

    /// <summary>
    /// Records an action that has just been done. Ignored while an undo or redo runs.
    /// </summary>
    void Push((string Description, ActionType Type) description, object source, Action undo, Action redo);

    /// <summary>
    /// Groups every action pushed until <see cref="EndTransaction"/> into one step.
    /// </summary>
    void BeginTransaction((string Description, ActionType Type) description, object source);

    void EndTransaction();

    void Undo();

    void Redo();

    void ClearHistory();
}
