using MiveLia.Wpf.UndoRedo;
using Prism.Mvvm;

namespace MiveLia.Wpf;

/// <summary>
/// A bindable base whose property changes can also be raised from outside, so undoable values
/// held for it (<see cref="UndoableProperty{T}"/>) notify its bindings on undo and redo.
/// </summary>
public abstract class BindableTracked : BindableBase, IRaisePropertyChanged
{
    void IRaisePropertyChanged.RaisePropertyChanged(string propertyName) => RaisePropertyChanged(propertyName);
}
