/*
 * Records each insert and remove made through the collection's public methods as an undo step. The
 * undo and redo closures call Insert and Remove again. Those calls re-enter the overrides, and the
 * context ignores their pushes while it replays. The description functions are evaluated at each
 * push, and the collection itself is the source, so Merge steps fold only within this collection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// An observable collection whose adds and removes are recorded in an undo/redo context.
/// </summary>
public class UndoableCollection<T> : ObservableCollection<T>
{
    private readonly Func<string> _addedDescription;
    private readonly ActionType _addedType;
    private readonly Func<string> _removedDescription;
    private readonly ActionType _removedType;
    private bool _suppressed;

    public IUndoRedoContext Context { get; }

    public UndoableCollection(IUndoRedoContext context, (Func<string> Description, ActionType Type) added,
        (Func<string> Description, ActionType Type) removed)
        : this(context, new List<T>(), added, removed)
    {
    }

    public UndoableCollection(IUndoRedoContext context, List<T> items, (Func<string> Description, ActionType Type) added,
        (Func<string> Description, ActionType Type) removed)
        : base(items)
    {
        // When the context is null, changes are applied but never recorded.
        Context = context;
        (_addedDescription, _addedType) = added;
        (_removedDescription, _removedType) = removed;
    }

    /// <summary>
    /// Adds without recording an undo step; the change is announced only when asked.
    /// </summary>
    public void AddSuppressed(T item, bool raiseChangeEvent)
    {
        _suppressed = !raiseChangeEvent;
        try
        {
            // Adding through Items bypasses InsertItem, so no step is pushed and no event is
            // raised here.
            Items.Add(item);
            if (raiseChangeEvent)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, Items.Count - 1));
        }
        finally
        {
            _suppressed = false;
        }
    }

    /// <summary>
    /// Tells bindings that the whole collection changed.
    /// </summary>
    public void RaiseReset()
    {
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        // The index is clamped because the collection may have shrunk since. For example, an item
        // first inserted at index 5 is re-inserted at index 3 when only three items remain.
        Context?.Push((_addedDescription(), _addedType), this, () => Remove(item), () => Insert(Math.Min(index, Count), item));
    }

    protected override void RemoveItem(int index)
    {
        // The item is read before removal so the closures can restore it.
        var item = this[index];
        base.RemoveItem(index);
        // Undo re-inserts at the old index, clamped as in InsertItem. Redo removes the first equal
        // item.
        Context?.Push((_removedDescription(), _removedType), this, () => Insert(Math.Min(index, Count), item), () => Remove(item));
    }
}
