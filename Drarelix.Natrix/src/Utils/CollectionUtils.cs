using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Utils;

public static class CollectionUtils
{
    public static ICollection<char> OptimizeContains(string array)
    {
        return OptimizeContains(array.ToCharArray());
    }

    /// <summary>
    /// Up to 20 items stay a linear array; larger inputs are hashed for lookup.
    /// </summary>
    public static ICollection<T> OptimizeContains<T>(params T[] array)
    {
        return array.Length <= 20 ? array : new HashSet<T>(array);
    }

    public static bool IsOneOf<T>(this T item, params T[] items) where T : Enum
    {
        return items.Contains(item);
    }
}
