using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

/// <summary>
/// Follows a stream of value lists. Each value keeps the item that matches it; values with no
/// match get a new item from create. With owned items (view models made here) an item that drops
/// out is disposed.
/// </summary>
internal class ReactiveList<TValue, T> : ReactiveCollectionView<T>, IReactiveList<T>
{
    private readonly IObservable<IEnumerable<TValue>> _values;
    private readonly Func<TValue, T> _create;
    private readonly Func<T, TValue, bool> _match;
    private readonly bool _ownsItems;

    public ReactiveList(
        IObservable<IEnumerable<TValue>> values,
        Func<TValue, T> create,
        Func<T, TValue, bool> match,
        bool ownsItems,
        IReactiveViewModelHost viewModelHost,
        IScheduler uiScheduler)
        : base(viewModelHost, uiScheduler)
    {
        _values = values;
        _create = create;
        _match = match;
        _ownsItems = ownsItems;
        Start(null);
    }

    protected override IDisposable Subscribe()
    {
        return _values.Subscribe(OnValues);
    }

    private void OnValues(IEnumerable<TValue> values)
    {
        var unused = Items.ToList();
        var items = new List<T>();

        foreach (var value in values)
        {
            // Each old item is taken at most once, so two equal values get two items.
            var i = unused.FindIndex(item => _match(item, value));

            if (i >= 0)
            {
                items.Add(unused[i]);
                unused.RemoveAt(i);
            }
            else
            {
                items.Add(ViewModelHost.HostViewModel(() => _create(value)));
            }
        }

        SetItems(items);

        if (_ownsItems)
        {
            foreach (var item in unused.OfType<IDisposable>())
            {
                item.Dispose();
            }
        }
    }

    public override void Dispose()
    {
        if (_ownsItems)
        {
            foreach (var item in Items.OfType<IDisposable>())
            {
                item.Dispose();
            }
        }

        base.Dispose();
    }
}
