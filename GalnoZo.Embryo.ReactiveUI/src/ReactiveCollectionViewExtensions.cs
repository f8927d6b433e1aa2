using System;
using GalnoZo.Embryo.ReactiveUI.Internal;

namespace GalnoZo.Embryo.ReactiveUI;

/// <summary>
/// Derived views. Each derived view is disposed together with its source.
/// </summary>
public static class ReactiveCollectionViewExtensions
{
    /// <summary>
    /// Keeps the items for which filter returns true under the latest filter parameters.
    /// </summary>
    public static IFilteredReactiveCollectionView<T> Filter<T, TFilterParams>(
        this IReactiveCollectionView<T> source,
        IObservable<TFilterParams> filterParams,
        Func<TFilterParams, T, bool> filter)
    {
        return new FilteredReactiveCollectionView<T, TFilterParams>(filterParams, source, filter);
    }

    /// <summary>
    /// Orders the items by compare; equal items keep their source order.
    /// </summary>
    public static IReactiveCollectionView<T> Sort<T>(this IReactiveCollectionView<T> source, Func<T, T, int> compare)
    {
        return new SortedReactiveCollectionView<T, object>(null, source, (_, x, y) => compare(x, y));
    }

    /// <summary>
    /// Shows the page of pageSize items at the latest page index.
    /// </summary>
    public static IPagedReactiveCollectionView<T> Page<T>(
        this IReactiveCollectionView<T> source,
        IObservable<int> pageIndex,
        int pageSize)
    {
        return new PagedReactiveCollectionView<T>(pageIndex, source, pageSize);
    }
}
