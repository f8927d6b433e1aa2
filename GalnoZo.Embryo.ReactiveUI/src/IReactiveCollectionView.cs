/*
 * Declares the base collection view. It is an enumerable that raises collection and property
 * change notifications, and it exposes emptiness, count, a UI scheduler and its view model host.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveCollectionView<out T> :
    IEnumerable<T>,
    INotifyCollectionChanged,
    INotifyPropertyChanged
{
    public bool IsEmpty { get; }

    public int Count { get; }

    public IScheduler UiScheduler { get; }

    public IReactiveViewModelHost ViewModelHost { get; }
}
