namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// A document whose edits can be undone and redone.
/// </summary>
public interface IUndoRedoDocument
{
    IUndoRedoContext UndoRedoContext { get; }
}
