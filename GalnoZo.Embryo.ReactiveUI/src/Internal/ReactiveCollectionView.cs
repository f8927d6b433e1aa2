using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

/// <summary>
/// Base of the list, filtered and paged views: a list of items replaced as a whole, with change
/// events raised on the UI scheduler. Activation is counted over CollectionChanged and
/// PropertyChanged handlers, as in SortedReactiveCollectionView.
/// </summary>
internal abstract class ReactiveCollectionView<T> : IReactiveCollectionView<T>, IDisposable, IReactiveCollectionViewContext
{
    private readonly CompositeDisposable _disposables = new();
    private List<T> _items = new();
    private IDisposable _subscription;
    private int _activationCount;
    private bool _isDisposed;

    protected ReactiveCollectionView(IReactiveViewModelHost viewModelHost, IScheduler uiScheduler)
    {
        ViewModelHost = viewModelHost;
        UiScheduler = uiScheduler;
    }

    /// <summary>
    /// Called by derived constructors once their fields are set.
    /// </summary>
    protected void Start(IReactiveCollectionView<T> source)
    {
        (source as IReactiveCollectionViewContext)?.AddLinkedDisposable(this);

        if (ViewModelHost.AutoActivate)
        {
            Activate();
            _activationCount++;
        }
    }

    protected abstract IDisposable Subscribe();

    private void Activate()
    {
        _subscription = Subscribe();
    }

    private void Deactivate()
    {
        if (!_isDisposed)
        {
            _subscription?.Dispose();
            _subscription = null;
        }
    }

    public bool IsEmpty => _items.Count == 0;

    public int Count => _items.Count;

    public IScheduler UiScheduler { get; }

    public IReactiveViewModelHost ViewModelHost { get; }

    protected IReadOnlyList<T> Items => _items;

    private event NotifyCollectionChangedEventHandler InternalCollectionChanged;

    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
        add
        {
            // Added before activation, so the handler sees the first items arrive.
            InternalCollectionChanged += value;
            AddHandler();
        }

        remove
        {
            InternalCollectionChanged -= value;
            RemoveHandler();
        }
    }

    private event PropertyChangedEventHandler InternalPropertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            // Added before activation, so the handler sees the first items arrive.
            InternalPropertyChanged += value;
            AddHandler();
        }

        remove
        {
            InternalPropertyChanged -= value;
            RemoveHandler();
        }
    }

    private void AddHandler()
    {
        if (_activationCount++ == 0)
        {
            Activate();
        }
    }

    private void RemoveHandler()
    {
        if (--_activationCount == 0)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Replaces all items and raises one Reset when the sequence changed, IsEmpty and Count when
    /// they changed, and the other properties named every time.
    /// </summary>
    protected void SetItems(List<T> items, params string[] otherProperties)
    {
        var changed = !_items.SequenceEqual(items, StateComparer<T>.Instance);
        var wasEmpty = IsEmpty;
        var count = Count;

        _items = items;

        if (changed)
        {
            Raise(() => InternalCollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
        }

        if (IsEmpty != wasEmpty)
        {
            RaisePropertyChanged(nameof(IsEmpty));
        }

        if (Count != count)
        {
            RaisePropertyChanged(nameof(Count));
        }

        foreach (var propertyName in otherProperties)
        {
            RaisePropertyChanged(propertyName);
        }
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        Raise(() => InternalPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    private void Raise(Action raise)
    {
        UiScheduler.Schedule(raise);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void AddLinkedDisposable(IDisposable disposable)
    {
        _disposables.Add(disposable);
    }

    public virtual void Dispose()
    {
        if (!_isDisposed)
        {
            _subscription?.Dispose();
            _subscription = null;
            _disposables.Dispose();
            _isDisposed = true;
        }
    }
}
