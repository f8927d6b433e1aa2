namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// Kind of an undoable action. Consecutive <see cref="Merge"/> actions with the same description and
/// source are undone as one step; every other kind is a step of its own.
/// </summary>
public enum ActionType
{
    Change,
    ChangeProperties,
    Edit,
    Merge,
    Modify,
    Redoable
}
