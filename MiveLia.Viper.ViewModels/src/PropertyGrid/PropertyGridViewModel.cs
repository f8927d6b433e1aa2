/*
 * Base for property grid view models that carry a PropertyGridKey, which is hidden from the grid
 * by Browsable(false). Helpers turn an observable immutable list into a collection of child view
 * models. Both helpers raise PropertyChanged for the given property name on every collection
 * change, so the grid can refresh that row. The editable variant also wraps add and remove
 * callbacks as commands gated by their observables.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive.Concurrency;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public abstract class PropertyGridViewModel : ReactiveViewModel
{
    protected PropertyGridViewModel(PropertyGridKey key)
    {
        this.Key = key;
    }

    [Browsable(false)]
    public PropertyGridKey Key { get; }

    protected ReactiveCollection<TViewModel> BindCollectionPropertyAsViewModels<TValue, TViewModel>(
        IObservable<IImmutableList<TValue>> values,
        Func<TValue, TViewModel> create,
        Func<TViewModel, TValue, bool> match,
        string propertyName)
    {
        // create and match are passed unchanged to BindListAsViewModels, and the result is wrapped
        // in a ReactiveCollection.
        var i = BindListAsViewModels(values, create, match);
        i.CollectionChanged += (_, _) => RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        return new ReactiveCollection<TViewModel>(i);
    }

    protected EditableReactiveCollection<TViewModel> BindEditableCollectionPropertyAsViewModels<TValue, TViewModel>(
        IObservable<IImmutableList<TValue>> values,
        Func<TValue, TViewModel> create,
        Func<TViewModel, TValue, bool> match,
        Action onAddItem,
        IObservable<bool> canAddItem,
        Action<TViewModel> onRemoveItem,
        IObservable<bool> canRemoveItem,
        string propertyName)
    {
        var i = BindListAsViewModels(values, create, match);
        i.CollectionChanged += (_, _) => RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        var addItem = BindCommand(onAddItem, canAddItem);
        // onRemoveItem takes a TViewModel, so the remove command acts on a particular item view
        // model, while the add command takes no item.
        var removeItem = BindCommand(onRemoveItem, canRemoveItem);
        return new EditableReactiveCollection<TViewModel>(i, addItem, removeItem);
    }
}
