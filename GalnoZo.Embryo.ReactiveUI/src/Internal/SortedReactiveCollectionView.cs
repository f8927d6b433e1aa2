/*
 * Presents a source collection view in sorted order without moving the items themselves. _original
 * mirrors the source in source order, and _sortedIndexes lists positions into _original, ordered
 * by a comparer built from the latest distinct sort parameters. Single-item adds and removes are
 * applied incrementally. Any other source change, and each new sort parameter value, rebuilds both
 * lists through Refresh. A property change on an item that implements INotifyPropertyChanged moves
 * that item to its new sorted position. Collection events and Count/IsEmpty notifications are
 * queued on the UI scheduler. Source subscriptions exist only while activated, either by listeners
 * or permanently by auto-activation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal class SortedReactiveCollectionView<T, TSortParams> : IReactiveCollectionView<T>, IDisposable, IReactiveCollectionViewContext
{
    /// <summary>
    /// Built once and reused for every IsEmpty and Count notification.
    /// </summary>
    private static readonly PropertyChangedEventArgs _isEmptyEventArgs = new PropertyChangedEventArgs(nameof(IsEmpty));
    private static readonly PropertyChangedEventArgs _countEventArgs = new PropertyChangedEventArgs(nameof(Count));

    private readonly IObservable<TSortParams> _sortParamsSource;
    private readonly IReactiveCollectionView<T> _source;
    private readonly Func<TSortParams, T, T, int> _compare;
    private readonly CompositeDisposable _disposables;
    /// <summary>
    /// Copy of the source in source order. Every entry of _sortedIndexes is a position in this
    /// list.
    /// </summary>
    private readonly List<T> _original;
    /// <summary>
    /// Maps sorted position to a position in _original. For example, _original [c, a, b] sorted
    /// ascending gives [1, 2, 0].
    /// </summary>
    private readonly List<int> _sortedIndexes;
    private IDisposable _subscription;
    private Comparer _comparer;
    /// <summary>
    /// Counts listeners on both events, plus one for auto-activation. Activate runs when the count
    /// leaves 0 and Deactivate when it returns to 0.
    /// </summary>
    private int _activationCount;
    /// <summary>
    /// Number of collection events queued so far. _raisedCount is the highest queued change already
    /// covered by a raised event.
    /// </summary>
    private int _changeCount;
    private int _raisedCount;
    private bool _isDisposed;

    public SortedReactiveCollectionView(
        IObservable<TSortParams> sortParamsSource,
        IReactiveCollectionView<T> source,
        Func<TSortParams, T, T, int> compare)
    {
        // If the source is itself a view context, this view is registered with it, so disposing
        // the source also disposes this view.
        var context = source as IReactiveCollectionViewContext;

        _sortParamsSource = sortParamsSource;
        _source = source;
        _compare = compare;
        _disposables = new CompositeDisposable();
        _original = new List<T>();
        _sortedIndexes = new List<int>();
        // Sorting uses default sort parameters until the parameter source emits. With no parameter
        // source, that default is kept for good.
        _comparer = new Comparer(default, compare, _original);
        UiScheduler = source.UiScheduler;
        ViewModelHost = source.ViewModelHost;

        // Auto-activation holds one count for good, so the count never returns to 0: adding a
        // listener takes it to 2, and removing it brings it back to 1 without deactivating.
        if (ViewModelHost.AutoActivate)
        {
            Activate();
            _activationCount++;
        }

        context?.AddLinkedDisposable(this);
    }

    private void Activate()
    {
        if (_sortParamsSource != null)
        {
            // Filling the lists first means the view has content even before any sort parameters
            // arrive. If the parameter source emits on subscribe, the lists are rebuilt again with
            // those parameters.
            Refresh();

            _subscription = _sortParamsSource
                .DistinctUntilChanged()
                .Subscribe(sortParams =>
                {
                    // Each Comparer captures its parameters, so a new one is built per value. All
                    // of them read the same _original list.
                    _comparer = new Comparer(sortParams, _compare, _original);
                    Refresh();
                });
        }
        else
        {
            Refresh();
        }

        _source.CollectionChanged += OnSourceCollectionChanged;
    }

    private void Deactivate()
    {
        // Dispose has already detached everything, so a later listener removal does nothing here.
        if (!_isDisposed)
        {
            _source.CollectionChanged -= OnSourceCollectionChanged;
            _subscription?.Dispose();
            _subscription = null;

            // Only the item handlers are detached. The lists keep their contents until the next
            // Activate rebuilds them through Refresh.
            foreach (var item in _original.OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }
    }

    public bool IsEmpty => _sortedIndexes.Count == 0;

    public int Count => _sortedIndexes.Count;

    public IScheduler UiScheduler { get; }

    public IReactiveViewModelHost ViewModelHost { get; }

    private event NotifyCollectionChangedEventHandler InternalCollectionChanged;

    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
        add
        {
            // Both events share one count, so the first listener of either event activates the
            // view.
            if (_activationCount == 0)
            {
                Activate();
            }

            InternalCollectionChanged += value;

            _activationCount++;
        }

        remove
        {
            // The count drops before the handler is removed, and the last removal of either event
            // deactivates the view.
            _activationCount--;

            InternalCollectionChanged -= value;

            if (_activationCount == 0)
            {
                Deactivate();
            }
        }
    }

    private event PropertyChangedEventHandler InternalPropertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            if (_activationCount == 0)
            {
                Activate();
            }

            InternalPropertyChanged += value;

            _activationCount++;
        }

        remove
        {
            _activationCount--;

            InternalPropertyChanged -= value;

            if (_activationCount == 0)
            {
                Deactivate();
            }
        }
    }

    public void Dispose()
    {
        if (!_isDisposed)
        {
            // Deactivation runs here even while listeners or auto-activation still hold counts.
            Deactivate();

            _subscription?.Dispose();
            _subscription = null;

            // Disposes the views registered on this one through AddLinkedDisposable.
            _disposables.Dispose();

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Inserts the item at its source position, shifts stored positions to match, then finds its
    /// sorted slot by binary search. Example: _original [c, a] with sorted [1, 0]; adding b at 1
    /// gives _original [c, b, a], and the shift turns sorted into [2, 0]. Searching for 1 places b
    /// between a and c, giving [2, 1, 0], and an Add is raised at sorted position 1.
    /// </summary>
    private void HandleItemAdded(T item, int index)
    {
        NotifyOfPropertyChanges(() =>
        {
            if (item is INotifyPropertyChanged notify)
            {
                notify.PropertyChanged += OnItemPropertyChanged;
            }

            _original.Insert(index, item);

            // The shift must run before the search, because the comparer reads _original through
            // these positions.
            for (var i = 0; i < _sortedIndexes.Count; i++)
            {
                if (_sortedIndexes[i] >= index)
                {
                    _sortedIndexes[i]++;
                }
            }

            // After the shift no entry equals index, so the search returns the complement of the
            // insertion point, which is decoded below.
            var j = _sortedIndexes.BinarySearch(index, _comparer);

            if (j < 0)
            {
                j = ~j;
            }

            _sortedIndexes.Insert(j, index);

            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Add,
                item,
                j));
        });
    }

    private void HandleItemRemoved(T item, int index)
    {
        NotifyOfPropertyChanges(() =>
        {
            // Finds the sorted position of the removed source position before any positions are
            // shifted. This is a linear scan.
            var j = _sortedIndexes.IndexOf(index);

            _sortedIndexes.RemoveAt(j);

            // Positions above the removed one move down by one to match _original after its
            // RemoveAt below.
            for (var i = 0; i < _sortedIndexes.Count; i++)
            {
                if (_sortedIndexes[i] > index)
                {
                    _sortedIndexes[i]--;
                }
            }

            _original.RemoveAt(index);

            if (item is INotifyPropertyChanged notify)
            {
                notify.PropertyChanged -= OnItemPropertyChanged;
            }

            // The Remove event reports the item's sorted position, not its source position.
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Remove,
                item,
                j));
        });
    }

    private void Refresh()
    {
        NotifyOfPropertyChanges(() =>
        {
            // Handlers on the old items are removed before clearing, so items that left the source
            // stop triggering re-sorts. The current items are then hooked.
            foreach (var item in _original.OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }

            _original.Clear();
            _sortedIndexes.Clear();

            _original.AddRange(_source);

            foreach (var item in _original.OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }

            // Sorts the positions 0..n-1. The comparer's index tie-break gives a total order, and
            // equal items keep their source order.
            _sortedIndexes.AddRange(_original
                .Select((_, i) => i)
                .OrderBy(i => i, _comparer));

            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        });
    }

    private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only Add and Remove with exactly one item of type T are applied incrementally.
        // Multi-item changes, Replace, Move, Reset and other item types all rebuild through
        // Refresh.
        if (e.Action == NotifyCollectionChangedAction.Add &&
            e.NewItems is { Count: 1 } &&
            e.NewItems[0] is T item)
        {
            HandleItemAdded(item, e.NewStartingIndex);
        }
        else if (e.Action == NotifyCollectionChangedAction.Remove &&
            e.OldItems is { Count: 1 } &&
            e.OldItems[0] is T removedItem)
        {
            HandleItemRemoved(removedItem, e.OldStartingIndex);
        }
        else
        {
            Refresh();
        }
    }

    private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        NotifyOfPropertyChanges(() =>
        {
            if (sender is T item)
            {
                // If the source holds several equal items, IndexOf finds the first one, and that
                // is the entry re-sorted.
                var originalIndex = _original.IndexOf(item);
                var i = _sortedIndexes.IndexOf(originalIndex);

                // The entry is taken out before searching, so its slot is found among the other
                // items using its changed values. Example: sorted values [1, 5, 9] where 5 becomes
                // 10 is removed from 1 and reinserted at 2, raising Move to 2 from 1.
                _sortedIndexes.RemoveAt(i);

                var j = _sortedIndexes.BinarySearch(originalIndex, _comparer);

                if (j < 0)
                {
                    j = ~j;
                }

                _sortedIndexes.Insert(j, originalIndex);

                // No event is raised when the item stays at the same sorted position.
                if (j != i)
                {
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Move,
                        item,
                        j,
                        i));
                }
            }
        });
    }

    /// <summary>
    /// Snapshots IsEmpty and Count, runs the change, and raises PropertyChanged for whichever one
    /// differs. For example, removing the last item raises both, while a Move raises neither.
    /// </summary>
    private void NotifyOfPropertyChanges(Action action)
    {
        var wasEmpty = IsEmpty;
        var count = Count;

        action();

        if (IsEmpty != wasEmpty)
        {
            RaisePropertyChanged(_isEmptyEventArgs);
        }

        if (Count != count)
        {
            RaisePropertyChanged(_countEventArgs);
        }
    }

    private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // Events are queued on the UI scheduler, so the lists may have changed again by the time one
        // is raised; then one Reset is raised in its place and the events it covers are skipped.
        var change = ++_changeCount;

        // Example: changes 1, 2 and 3 are queued before any has run. Callback 1 sees 1 > 0, sets
        // _raisedCount to 3 and raises Reset because 1 != 3. Callbacks 2 and 3 then see change <=
        // 3 and raise nothing. A lone change has change == _raisedCount, so its own event is
        // raised.
        UiScheduler.Schedule(() =>
        {
            if (change > _raisedCount)
            {
                _raisedCount = _changeCount;
                InternalCollectionChanged?.Invoke(this, change == _raisedCount
                    ? e
                    : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        });
    }

    private void RaisePropertyChanged(PropertyChangedEventArgs e)
    {
        UiScheduler.Schedule(() =>
        {
            InternalPropertyChanged?.Invoke(this, e);
        });
    }

    /// <summary>
    /// Enumerates the live lists lazily. A list change during enumeration makes List's enumerator
    /// throw InvalidOperationException.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        return _sortedIndexes
            .Select(i => _original[i])
            .GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Lets views built on top of this one be disposed together with it.
    /// </summary>
    public void AddLinkedDisposable(IDisposable disposable)
    {
        _disposables.Add(disposable);
    }

    /// <summary>
    /// Orders positions in _original by the items they point to, using the captured sort parameters
    /// and compare delegate.
    /// </summary>
    private class Comparer : IComparer<int>
    {
        private readonly TSortParams _sortParams;
        private readonly Func<TSortParams, T, T, int> _compare;
        private readonly List<T> _original;

        public Comparer(
            TSortParams sortParams,
            Func<TSortParams, T, T, int> compare,
            List<T> original)
        {
            _sortParams = sortParams;
            _compare = compare;
            _original = original;
        }

        public int Compare(int x, int y)
        {
            var compare = _compare(_sortParams, _original[x], _original[y]);

            if (compare == 0)
            {
                // Equal items are ordered by position, so no two positions compare equal.
                // Positions are non-negative list indexes, so the subtraction cannot overflow.
                compare = x - y;
            }

            return compare;
        }
    }
}
