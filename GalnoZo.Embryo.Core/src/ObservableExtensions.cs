/*
 * Projects a state stream to derived values, dropping null projections, consecutive repeats or
 * both, so that subscribers see only values worth reacting to.
 */
using System.Reactive.Linq;

namespace GalnoZo.Embryo.Core;

/// <summary>
/// Selectors for state streams: skip null results, skip repeats, or both.
/// </summary>
public static class ObservableExtensions
{
    public static IObservable<TResult> SelectNotNull<TSource, TResult>(
        this IObservable<TSource> source,
        Func<TSource, TResult> selector)
    {
        // For an unconstrained TResult that is a non-nullable value type, the comparison with null
        // is always true, so nothing is dropped; the struct overload covers Nullable results.
        return source.Select(selector).Where(result => result != null);
    }

    /// <summary>
    /// For selectors that return a nullable value type; the values come out unwrapped.
    /// </summary>
    public static IObservable<TResult> SelectNotNull<TSource, TResult>(
        this IObservable<TSource> source,
        Func<TSource, TResult?> selector)
        where TResult : struct
    {
        return source.Select(selector).Where(result => result.HasValue).Select(result => result.Value);
    }

    public static IObservable<TResult> SelectNotNullDistinct<TSource, TResult>(
        this IObservable<TSource> source,
        Func<TSource, TResult> selector)
    {
        // Nulls are dropped before repeats are checked, so A, null, A gives a single A.
        return source.SelectNotNull(selector).DistinctUntilChanged();
    }

    public static IObservable<TResult> SelectNotNullDistinct<TSource, TResult>(
        this IObservable<TSource> source,
        Func<TSource, TResult?> selector)
        where TResult : struct
    {
        return source.SelectNotNull(selector).DistinctUntilChanged();
    }

    public static IObservable<TResult> SelectDistinct<TSource, TResult>(
        this IObservable<TSource> source,
        Func<TSource, TResult> selector)
    {
        // Nulls are kept here and compared like any other value with the default equality
        // comparer.
        return source.Select(selector).DistinctUntilChanged();
    }
}
