/*
 * Shows one page of a source collection view and rebuilds it whenever the page index changes or
 * the source raises CollectionChanged. It listens to both only while the view is active.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

/// <summary>
/// Shows one page of the source: pageSize items from page index times pageSize. An index past the
/// end shows an empty page. Until the first index arrives, page 0 is shown.
/// </summary>
internal class PagedReactiveCollectionView<T> : ReactiveCollectionView<T>, IPagedReactiveCollectionView<T>
{
    private readonly IObservable<int> _pageIndexSource;
    private readonly IReactiveCollectionView<T> _source;
    private readonly int _pageSize;
    private int _pageIndex;

    public PagedReactiveCollectionView(
        IObservable<int> pageIndexSource,
        IReactiveCollectionView<T> source,
        int pageSize)
        : base(source.ViewModelHost, source.UiScheduler)
    {
        _pageIndexSource = pageIndexSource;
        _source = source;
        _pageSize = pageSize;
        Start(source);
    }

    /// <summary>
    /// With page size 3, index 2 and 5 source items the page is empty, yet this is still true.
    /// </summary>
    public bool HasHiddenItemsBefore => _pageIndex > 0 && SourceCount > 0;

    /// <summary>
    /// With page size 10 and index 1, 25 source items give 20 &lt; 25, which is true, while 20
    /// items give false.
    /// </summary>
    public bool HasHiddenItemsAfter => (_pageIndex + 1) * _pageSize < SourceCount;

    public int SourceCount => _source.Count;

    protected override IDisposable Subscribe()
    {
        // Refreshing before subscribing shows the current page even if the index stream has not
        // emitted yet.
        Refresh();

        var subscription = _pageIndexSource
            .DistinctUntilChanged()
            .Subscribe(pageIndex =>
            {
                _pageIndex = pageIndex;
                Refresh();
            });

        _source.CollectionChanged += OnSourceCollectionChanged;

        return System.Reactive.Disposables.Disposable.Create(() =>
        {
            _source.CollectionChanged -= OnSourceCollectionChanged;
            subscription.Dispose();
        });
    }

    private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Refresh();
    }

    private void Refresh()
    {
        // Skip with a negative count skips nothing, so a negative index shows the first items.
        var items = _source.Skip(_pageIndex * _pageSize).Take(_pageSize).ToList();

        SetItems(items, nameof(SourceCount), nameof(HasHiddenItemsBefore), nameof(HasHiddenItemsAfter));
    }
}
