/*
 * Keeps a filtered copy of a source collection view and rebuilds it in full whenever the filter
 * parameters change or the source raises CollectionChanged. It listens to both only while the view
 * is active, and stops when the disposable returned by Subscribe is disposed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

/// <summary>
/// Shows the source items that pass the filter under the latest filter parameters. Until the first
/// parameters arrive nothing is shown, so the filter never sees default parameters.
/// </summary>
internal class FilteredReactiveCollectionView<T, TFilterParams> : ReactiveCollectionView<T>, IFilteredReactiveCollectionView<T>
{
    private readonly IObservable<TFilterParams> _filterParamsSource;
    private readonly IReactiveCollectionView<T> _source;
    private readonly Func<TFilterParams, T, bool> _filter;
    private TFilterParams _filterParams;
    private bool _hasFilterParams;

    public FilteredReactiveCollectionView(
        IObservable<TFilterParams> filterParamsSource,
        IReactiveCollectionView<T> source,
        Func<TFilterParams, T, bool> filter)
        : base(source.ViewModelHost, source.UiScheduler)
    {
        _filterParamsSource = filterParamsSource;
        _source = source;
        _filter = filter;
        // Start can activate at once under auto-activation, which calls Subscribe and reads these
        // fields, so they have to be set first.
        Start(source);
    }

    /// <summary>
    /// With 10 source items of which 4 pass, this is true. Before the first parameters arrive
    /// nothing is shown, so it is true whenever the source has items.
    /// </summary>
    public bool HasHiddenItems => SourceCount > Count;

    public int SourceCount => _source.Count;

    protected override IDisposable Subscribe()
    {
        // Parameters equal to the previous ones are skipped, so they cause no rebuild.
        var subscription = _filterParamsSource
            .DistinctUntilChanged()
            .Subscribe(filterParams =>
            {
                _filterParams = filterParams;
                _hasFilterParams = true;
                Refresh();
            });

        // If the source is a ReactiveCollectionView, adding this handler counts toward its
        // activation.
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
        var items = _hasFilterParams
            ? _source.Where(item => _filter(_filterParams, item)).ToList()
            : new();

        // SourceCount and HasHiddenItems are announced on every refresh, because they depend on
        // the source even when the shown items did not change.
        SetItems(items, nameof(SourceCount), nameof(HasHiddenItems));
    }
}
