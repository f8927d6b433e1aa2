/*
 * Extension helpers for membership tests over sequences, plus a converter that picks a collection
 * type suited to repeated Contains calls.
 */
namespace Drarelix.Viper.Utils;

public static class CollectionUtils
{
    public static ICollection<char> OptimizeContains(string array)
    {
        return OptimizeContains(array.ToCharArray());
    }

    /// <summary>
    /// Returns true when all is empty; each lookup scans items again.
    /// </summary>
    public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> all)
    {
        foreach (var item in all) {
            if (!items.Contains(item)) {
                return false;
            }
        }
        return true;
    }

    public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> any)
    {
        foreach (var item in items) {
            if (any.Contains(item)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Null gives an empty array. Arrays of up to 20 items are returned as they are, and larger
    /// ones are copied into a HashSet for faster lookups.
    /// </summary>
    public static ICollection<T> OptimizeContains<T>(params T[] array)
    {
        if (array == null) {
            return Array.Empty<T>();
        }
        if (array is ISet<T>) {
            return array;
        }
        return array.Length <= 20 ? array : new HashSet<T>(array);
    }

    public static bool IsOneOf<T>(this T item, params T[] itmes) where T:Enum
    {
        return itmes.Contains(item);
    }
}
