/*
 * Projects a stream of immutable dictionaries onto the value stored under one key, with null from
 * the selector marking a missing key. The Distinct variants differ only in using
 * SelectNotNullDistinct instead of SelectNotNull.
 */
using System;
using System.Collections.Immutable;
using GalnoZo.Embryo.Core;

namespace MiveLia.Viper.App;

public static class ObservableExtensions
{
    public static IObservable<TValue> GetObject<TKey, TValue>(
        this IObservable<IImmutableDictionary<TKey, TValue>> dictionary, TKey key)
        => dictionary.SelectNotNull<IImmutableDictionary<TKey, TValue>, TValue>(d =>
    {
        if (!d.TryGetValue(key, out var v))
        {
            return default;
        }

        return v;
    });

    public static IObservable<TValue> GetObjectDistinct<TKey, TValue>(
        this IObservable<IImmutableDictionary<TKey, TValue>> dictionary, TKey key)
        => dictionary.SelectNotNullDistinct<IImmutableDictionary<TKey, TValue>, TValue>(d =>
    {
        if (!d.TryGetValue(key, out var v))
        {
            return default;
        }

        return v;
    });

    /// <summary>
    /// A separate struct version is needed because default for a value type is not null. For an int
    /// map, a missing key would otherwise yield 0, which cannot be told apart from a stored 0.
    /// Returning null here makes the selector's result nullable.
    /// </summary>
    public static IObservable<TValue> GetValue<TKey, TValue>(this IObservable<IImmutableDictionary<TKey, TValue>> dictionary,
        TKey key)
        where TValue : struct
    {
        return dictionary.SelectNotNull<IImmutableDictionary<TKey, TValue>, TValue>(d =>
        {
            if (!d.TryGetValue(key, out var v))
            {
                return null;
            }

            return v;
        });
    }

    public static IObservable<TValue> GetValueDistinct<TKey, TValue>(this IObservable<IImmutableDictionary<TKey, TValue>> dictionary,
        TKey key)
        where TValue : struct
    {
        return dictionary.SelectNotNullDistinct<IImmutableDictionary<TKey, TValue>, TValue>(d =>
        {
            if (!d.TryGetValue(key, out var v))
            {
                return null;
            }

            return v;
        });
    }
}
