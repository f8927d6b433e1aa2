/*
 * Keeps the undo history as two stacks of steps. Push records a done action as a new step. It
 * appends to an open transaction instead, or folds consecutive Merge actions into one step. Undo
 * and Redo move a step between the stacks and run its actions inside Replay, which makes Push
 * ignore the changes those actions cause.
 */
namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// Undo and redo stacks of steps; a new step clears the redo stack.
/// </summary>
public class UndoRedoContext : IUndoRedoContext
{
    private readonly Stack<UndoRedoStep> _undo = new();
    private readonly Stack<UndoRedoStep> _redo = new();
    private UndoRedoStep _transaction;
    private int _transactionDepth;
    private bool _isReplaying;

    public IEnumerable<UndoRedoStep> UndoStack => _undo;

    public IEnumerable<UndoRedoStep> RedoStack => _redo;

    public void Push((string Description, ActionType Type) description, object source, Action undo, Action redo)
    {
        // Undo and redo actions usually call the same setters that push, so without this check a
        // replay would record new steps and clear the redo stack.
        if (_isReplaying)
            return;

        // The redo stack is left alone here and cleared only when the outermost transaction ends
        // with at least one action.
        if (_transaction != null)
        {
            _transaction.Actions.Add((undo, redo));
            return;
        }

        _redo.Clear();
        // A merge keeps the first undo of the run and the latest redo.
        if (description.Type == ActionType.Merge && _undo.TryPeek(out var top) && top.Type == ActionType.Merge
            && top.Description == description.Description && ReferenceEquals(top.Source, source))
        {
            // Merge steps hold a single action. For example, three Merge pushes with the same
            // description and source give one step: undo runs the first push's undo and redo runs
            // the third push's redo.
            top.Actions[0] = (top.Actions[0].Undo, redo);
            return;
        }

        var step = new UndoRedoStep(description.Description, description.Type, source);
        step.Actions.Add((undo, redo));
        _undo.Push(step);
    }

    public void BeginTransaction((string Description, ActionType Type) description, object source)
    {
        // Only the outermost call opens a step, so the description of any nested call is dropped.
        if (_transactionDepth++ == 0)
            _transaction = new UndoRedoStep(description.Description, description.Type, source);
    }

    public void EndTransaction()
    {
        // An unmatched EndTransaction is ignored, and inner ends only lower the depth.
        if (_transactionDepth == 0 || --_transactionDepth > 0)
            return;

        var step = _transaction;
        _transaction = null;
        // An empty transaction records nothing and keeps the redo history.
        if (step.Actions.Count == 0)
            return;

        _redo.Clear();
        _undo.Push(step);
    }

    public void Undo()
    {
        if (!_undo.TryPop(out var step))
            return;

        Replay(() =>
        {
            // Actions of a step are undone in reverse order.
            for (var i = step.Actions.Count - 1; i >= 0; i--)
                step.Actions[i].Undo();
        });
        _redo.Push(step);
    }

    public void Redo()
    {
        if (!_redo.TryPop(out var step))
            return;

        Replay(() =>
        {
            // Redo runs the actions in the order they were recorded, the reverse of Undo.
            foreach (var action in step.Actions)
                action.Redo();
        });
        _undo.Push(step);
    }

    public void ClearHistory()
    {
        // An open transaction and its depth are not reset.
        _undo.Clear();
        _redo.Clear();
    }

    private void Replay(Action action)
    {
        _isReplaying = true;
        try
        {
            action();
        }
        finally
        {
            _isReplaying = false;
        }
    }
}
