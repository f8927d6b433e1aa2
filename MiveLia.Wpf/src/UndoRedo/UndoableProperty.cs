namespace MiveLia.Wpf.UndoRedo;

/// <summary>
/// A property value whose changes are recorded in an undo/redo context. The owner is notified of
/// each change, also on undo and redo.
/// </summary>
public class UndoableProperty<T>
{
    private readonly IRaisePropertyChanged _owner;
    private readonly string _propertyName;
    private readonly Func<string> _description;
    private readonly ActionType _type;
    private T _value;

    public IUndoRedoContext Context { get; }

    public UndoableProperty(IRaisePropertyChanged owner, IUndoRedoContext context, string propertyName,
        (Func<string> Description, ActionType Type) description, T value)
    {
        _owner = owner;
        Context = context;
        _propertyName = propertyName;
        _description = description.Description;
        _type = description.Type;
        _value = value;
    }

    public UndoableProperty(IRaisePropertyChanged owner, IUndoRedoContext context, string propertyName,
        (string Description, ActionType Type) description, T value)
        : this(owner, context, propertyName, (() => description.Description, description.Type), value)
    {
    }

    public T GetValue() => _value;

    /// <summary>
    /// Returns false, recording nothing, when the value is unchanged.
    /// </summary>
    public bool SetValue(T value)
    {
        if (EqualityComparer<T>.Default.Equals(_value, value))
            return false;

        var oldValue = _value;
        Apply(value);
        Context?.Push((_description(), _type), _owner, () => Apply(oldValue), () => Apply(value));
        return true;
    }

    private void Apply(T value)
    {
        _value = value;
        _owner.RaisePropertyChanged(_propertyName);
    }
}
